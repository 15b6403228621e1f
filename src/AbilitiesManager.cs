/*
 * Singleton holding editor-assigned prefab and sprite references for ability effects and
 * projectiles, exposed through its shared instance.
 */
using DorlaVia.Utils;
using UnityEngine;

public class AbilitiesManager : Singleton<AbilitiesManager>
{
    public GameObject Dagger;
    public GameObject Shuriken;

    public GameObject HealRadius;
    public GameObject Heal;

    public GameObject Strength;

    public GameObject Pitchfork;

    public GameObject PlagueRadius;
    public GameObject Drain;

    public GameObject Weakness;

    public GameObject Rocket;
    public Sprite BanditWeapon;

    public GameObject Bullet;    
}
