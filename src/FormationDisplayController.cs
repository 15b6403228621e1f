/*
 * Builds the formation board on Awake: for each formation definition held by FormationManager, one
 * EntryPrefab is instantiated under this object and given its definition and the shared loading
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class FormationDisplayController : MonoBehaviour {

    public GameObject EntryPrefab;
    public GameObject LoadingPopup;
        
    public List<FormationItemController> _displayedEntries;


    private void Awake()
    {
        CreateFormationsBoard();
    }

    /// <summary>
    /// Each entry is added before its null check, so list index i matches data index i. A missing
    /// EntryPrefab logs an error once per definition.
    /// </summary>
    private void CreateFormationsBoard()
    {
        for (int i = 0; i < FormationManager.Instance.PlayfabFormationsData.Count; i++)
        {
            if (EntryPrefab)
            {
                FormationItemController controller;

                GameObject go = Instantiate(EntryPrefab, transform, false);
                controller = go.GetComponent<FormationItemController>();

                _displayedEntries.Add(controller);

                if (controller != null) controller.Initialize(FormationManager.Instance.PlayfabFormationsData[i], LoadingPopup);
                else Debug.LogError("Cannot instantiate formation prefab!");
            }
            else
            {
                Debug.LogError("Prefab not set!");
            }

        }
    }

    void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {

    }
}
