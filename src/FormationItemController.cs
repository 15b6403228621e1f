/*
 * Drives one formation entry on the board: it activates one of the in-use, select, buy or locked
 * states and lets the player buy or choose the formation. A purchase goes through
 * FormationManager's server call, with the loading popup shown until the reply. Choosing updates
 * the local formation ID and signals the other entries through SignalDeselectItem so the previous
 * one reverts to Select. It then sends the new ID to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab.ClientModels;
using PlayFab;

using DorlaVia.Utils;
using DorlaVia.Server.Playfab;
using Assets.ExternalAssets.DorlaVia.View.Window;

using System.Linq;

using Assets.Scripts.Data;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Utils.Analytics;
using Assets.Scripts.WindowsV2.ShopWindow;
using static Assets.Scripts.Core.Game;

public class FormationItemController : MonoBehaviour
{

    private string _id;
    private int _price;
    private GameObject _popup;

    public GameObject Select;
    public GameObject Locked;
    public GameObject InUse;
    public GameObject Buy;

    public Button SelectButton;
    public Button BuyButton;

    public TextMeshProUGUI Level;
    public TextMeshProUGUI Price;
    public Image Image;

    /// <summary>
    /// Listeners are added on enable and removed on disable, so an entry that is toggled off and on
    /// does not register twice.
    /// </summary>
    private void OnEnable()
    {
        if (SelectButton)
            SelectButton.onClick.AddListener(SelectClicked);

        if (BuyButton)
            BuyButton.onClick.AddListener(BuyClicked);

        if (FormationManager.Instance)
            FormationManager.Instance.SignalDeselectItem.AddListener(DeselectItem);
    }

    private void OnDisable()
    {
        if (SelectButton)
            SelectButton.onClick.RemoveListener(SelectClicked);

        if (BuyButton)
            BuyButton.onClick.RemoveListener(BuyClicked);

        if (FormationManager.Instance)
            FormationManager.Instance.SignalDeselectItem.RemoveListener(DeselectItem);
    }

    private void DeselectItem(int ID)
    {
        // Only the entry whose id matches the dispatched ID reverts from InUse to Select. Ids are
        // numeric strings parsed with Convert.ToInt32.
        if (ID == System.Convert.ToInt32(_id))
        {
            InUse.SetActive(false);
            Select.SetActive(true);
        }
    }

    private void SelectClicked()
    {
        // Dispatched with the old formation ID before it is overwritten, so the previously used
        // entry reverts. If that entry is this one, the next two lines set it back to InUse.
        FormationManager.Instance.SignalDeselectItem.Dispatch(GlobalData.ApplicationData.FormationID);

        Select.SetActive(false);
        InUse.SetActive(true);
        // The local value changes at once; FormationManager.UpdateFormation sends it to the server.
        GlobalData.ApplicationData.FormationID = System.Convert.ToInt32(_id);
        // Must follow the assignment, because the request is built from the stored ID; success
        // needs no action, so its callback is null.
        FormationManager.Instance.UpdateFormation(null, error => Debug.LogError("Formation update unsuccessful!: " + error));
    }

    public void Deselect()
    {
        Select.SetActive(true);
        InUse.SetActive(false);
    }

    private void BuyClicked()
    {
        // Without enough coins the shop opens on its coins tab, and no purchase is attempted.
        if (!Currency.Instance.HasEnoughCurrency(CurrencyID.Coins, _price))
        {
            GlobalAnalytics.LogShopScreenShow(ShopWindowController.Tab.Coins.ToString(), "FormationWindow");
            WindowManager.GetParentWindowDetail(gameObject).ShowShop(ShopWindowController.Tab.Coins);
        }
        else
        {
            _popup.SetActive(true);
            FormationManager.Instance.BuyFormationOnServer(_id, BuyOK, BuyFailed);
        }
    }

    private void BuyOK(ExecuteCloudScriptResult result)
    {
        _popup.SetActive(false);
        Currency.Instance.SpendCurrencyLocal(CurrencyID.Coins, _price);

        // The bought-formations array is copied into a list, the new id is appended, and the list
        // is turned back into an array.
        GlobalData.ApplicationData.boughtFormations = new System.Collections.Generic.List<int>(GlobalData.ApplicationData.boughtFormations) { System.Convert.ToInt32(_id) }.ToArray();

        Buy.SetActive(false);
        Select.SetActive(true);
    }

    private void BuyFailed(PlayFabError error)
    {
        _popup.SetActive(false);
        Debug.LogError("Formation buy unsuccessful!: " + error);
    }

    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// States are checked in order: the current formation shows InUse, an owned one Select, one the
    /// player's level allows Buy, and anything else Locked with its required level. The sprite path
    /// appends id to "Formations/formation0", so id "3" loads "Formations/formation03".
    /// </summary>
    public void Initialize(FormationDef definition, GameObject LoadingPopup)
    {
        _id = definition.id;
        _price = definition.price;
        _popup = LoadingPopup;
        Price.text = _price.ToString();
        Image.sprite = Resources.Load<Sprite>("Formations/formation0" + definition.id);
        if (System.Convert.ToInt32(definition.id) == GlobalData.ApplicationData.FormationID)
        {
            InUse.SetActive(true);
        }
        else if (GlobalData.ApplicationData.boughtFormations.Any(i => i == System.Convert.ToInt32(definition.id)))
        {
            Select.SetActive(true);
        }
        else if (PlayfabManager.Instance.Player.Level >= definition.reqLvl)
        {
            Buy.SetActive(true);
        }
        else
        {
            Locked.SetActive(true);
            Level.text = definition.reqLvl.ToString();
        }
    }
}
