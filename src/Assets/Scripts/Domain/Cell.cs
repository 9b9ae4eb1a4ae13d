/*
 * Wraps a board cell's GameObject with its type and a super-affected flag, and updates its Slime,
 * Empty and Borders children and its sprite to match.
 */
using UnityEngine;

namespace Assets.Scripts.Domain
{
	public class Cell
	{
		public Cell(GameObject gameObject, CellType cellType)
		{
			GameObject = gameObject;
		    CellType = cellType;
		}

		public GameObject GameObject { get; private set; }
		public CellType CellType { get; set; }
        public bool IsSuperAffected { get; set; } 

		public override string ToString()
		{
			return CellType.ToString();
		}

        /// <summary>
        /// Slime and Empty children show only for their own types, the cell sprite is hidden on
        /// Empty cells, and super-affected cells are tinted gray instead of white.
        /// </summary>
        public void UpdateView()
        {
            Transform slime = GameObject.transform.FindChild("Slime");
            Transform empty = GameObject.transform.FindChild("Empty");

            slime.gameObject.SetActive(CellType == CellType.Slime);
            empty.gameObject.SetActive(CellType == CellType.Empty);
            GameObject.GetComponent<UISprite>().enabled = CellType != CellType.Empty;
            GameObject.GetComponent<UISprite>().color = IsSuperAffected ? Color.gray : Color.white;
        }

        public void EnableBorder(BorderType type)
        {
            // Borders that are already active are left as they are, so repeated calls change
            // nothing.
            var border = GameObject.transform.FindChild("Borders/" + type);
            if (border.gameObject.activeSelf || border.gameObject.activeInHierarchy) return;
            border.gameObject.SetActive(true);
        }

        public void DisableBorders()
        {
            var borders = GameObject.transform.FindChild("Borders");
            // GetComponentsInChildren skips inactive objects by default, so only borders currently
            // shown are found and switched off.
            var sprites = borders.GetComponentsInChildren<UISprite>();
            foreach (var sprite in sprites)
            {
                sprite.gameObject.SetActive(false);
            }
        }

        public void SetGreenCell2()
        {
            UISprite sprite = GameObject.GetComponent<UISprite>();
            sprite.spriteName = "BoardCellGreen2";
        }

        public void SetGreenCell1()
        {
            UISprite sprite = GameObject.GetComponent<UISprite>();
            sprite.spriteName = "BoardCellGreen1";
        }
	}
}
