using UnityEngine;

namespace Assets.Scripts.Objects.Chests
{
    /// <summary>
    /// A chest kind with its closed and opened sprites.
    /// </summary>
    public class Chest : ScriptableObject
    {
        public ChestID ChestID;
        public Sprite ChestClosedIcon;
        public Sprite ChestOpenedIcon;
    }
}
