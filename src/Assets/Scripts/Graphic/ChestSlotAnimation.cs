/*
 * Shows a chest icon on a slot, then hides the slot's object after AnimLen seconds.
 */
using Assets.Scripts.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Graphic
{
    public class ChestSlotAnimation : MonoBehaviour
    {
        public Image ChestIcon;
        public float AnimLen = 2.3f;

        void Start()
        {
            
        }

        void Update()
        {
            
        }

        public void Animate(Sprite chestIcon)
        {
            if (ChestIcon != null && chestIcon != null)
            {
                ChestIcon.sprite = chestIcon;
            }
            // Invoke looks up Deactivate by its name string, so the two must stay in step; each
            // Animate call schedules another deactivation.
            Invoke("Deactivate", AnimLen);
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
