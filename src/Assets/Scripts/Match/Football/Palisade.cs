using UnityEngine;

namespace Assets.Scripts.Match.Football
{
    /// <summary>
    /// The wall in front of a goal. A perk shifts it sideways by an offset until the perk is removed.
    /// </summary>
    public class Palisade : MonoBehaviour
    {
        public float PerkOffset;

        private Vector3 _basePosition;

        private void Awake()
        {
            _basePosition = transform.localPosition;
        }

        public void Raise()
        {
            gameObject.SetActive(true);
            transform.localPosition = _basePosition + new Vector3(PerkOffset, 0f, 0f);
        }

        public void RaiseByPerk(float offsetX)
        {
            PerkOffset = offsetX;
            Raise();
        }

        public void RemovePerk()
        {
            PerkOffset = 0f;
            Raise();
        }
    }
}
