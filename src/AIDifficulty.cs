/*
 * A designer-made asset holding per-difficulty AI switches; two of its flags are not stored but
 * read live from the current PrototypeSettings instance.
 */
using Assets.Scripts.Data;
using Assets.Scripts.DorlaVia.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "ChatBotSettings", menuName = "DorlaVia/AI/AI Difficulty")]
public class AIDifficulty : ScriptableObject
{
    //Behaviours
    public bool GoalShootModule;
    public bool WallShootModule;
    public bool PlayerShootModule;

    /// <summary>
    /// Both derived flags read the same setting inverted, so exactly one is true at a time.
    /// </summary>
    public bool UsePredeterminedHero => DataObject<PrototypeSettings>.Instance.UseFixedTurnOrder;
    public bool ClearPathDetectionModule => !DataObject<PrototypeSettings>.Instance.UseFixedTurnOrder;
    public bool PlayerAttackModuleActive;    
}
