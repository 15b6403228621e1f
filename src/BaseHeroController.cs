using Assets.Scripts.Photon;
using TMPro;
using UnityEngine;

/// <summary>
/// A hero disc of a match: its body, its shot-simulation sync and the bar that previews the damage
/// a goal would deal to its team.
/// </summary>
public class BaseHeroController : MonoBehaviour
{
    public float Damage;
    public TMP_Text DamageBar;

    public Rigidbody RBody { get; private set; }
    public PhotonSimulationController SimController { get; private set; }

    private void Awake()
    {
        RBody = GetComponent<Rigidbody>();
        SimController = GetComponent<PhotonSimulationController>();
    }

    public void ShowDamageBar(int dmg)
    {
        DamageBar.text = "-" + dmg;
        DamageBar.gameObject.SetActive(true);
    }

    public void HideDamageBar()
    {
        DamageBar.gameObject.SetActive(false);
    }
}
