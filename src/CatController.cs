/*
 * Drives one board piece: its block type and color pick which of five color children, box, super
 * markers and sprite are shown. Setting Color selects the matching ColorController, which
 * highlighting and the ear and eye animations then act on, so a color must be set before those
 * run. Tutorial code dims pieces through SetAlpha and marks them with IsDisabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Domain;
using UnityEngine;

public class CatController : MonoBehaviour 
{
    public static readonly List<CatColor> COLOR_LIST = new List<CatColor>
    {
        CatColor.Blue,
        CatColor.Green,
        CatColor.Purple,
        CatColor.Red,
        CatColor.Yellow
    };

    public static readonly List<CatBlockType> SUPERS_LIST = new List<CatBlockType>
    {
        CatBlockType.SuperCatHorizontal,
        CatBlockType.SuperCatVertical
    };

    public Transform box;

    //for super
    public Transform hor;
    public Transform ver;
    public Transform msk;

    public ColorController yellow;
    public ColorController red;
    public ColorController green;
    public ColorController blue;
    public ColorController purple;
    /// <summary>
    /// Null until Color is first set; UpdateView, SetHighlighted and the animation methods all read
    /// it.
    /// </summary>
    private ColorController color;

    public Transform cat;

    public UISprite sprite;
    public UIWidget puff;
    public UILabel Label;

    private CatColor mColor;

	/// <summary>
	/// Called by OnPuffFinished with no null check, so it must be set before the puff finishes.
	/// </summary>
	public System.Action callback { get; set; }

	public Animation Animation;

	public void OnPuffFinished()
	{
		callback();
	}

	public CatBlockType CatBlockType { get; set; }
    public bool IsDisabled { get; set; }
    public CatColor Color
    {
        get
        {
            return mColor;
        }
        set
        {
            // Every assignment re-selects the ColorController, so changing color alone updates
            // which child the highlights and animations use.
            mColor = value;
            SetColorBasedProperties();
        }
    }

	/// <summary>
	/// Write-only: the number is only shown on Label.
	/// </summary>
	public int Cost
	{
		set
		{
			Label.text = value.ToString();
		}
	}

    public void InitCatController(CatBlockType catBlockType, CatColor catColor)
    {
        CatBlockType = catBlockType;

        // New pieces start with the puff nearly transparent, the label hidden and the sprite fully
        // opaque.
        puff.alpha = 0.01f;
        Label.alpha = 0f;
        sprite.alpha = 1f;

        IsDisabled = false;
        Color = catColor;
        SetColorBasedProperties();
    }

    private void SetColorBasedProperties()
    {
        // A value outside the five colors throws ArgumentOutOfRangeException.
        switch (Color)
        {
            case CatColor.Red:
                color = red;
                break;
            case CatColor.Green:
                color = green;
                break;
            case CatColor.Blue:
                color = blue;
                break;
            case CatColor.Purple:
                color = purple;
                break;
            case CatColor.Yellow:
                color = yellow;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        color.eyes.gameObject.SetActive(true);
    }

    /// <summary>
    /// Static when the cell is empty or the piece is an obstacle or None.
    /// </summary>
    public bool IsStatic(Cell cell)
    {
        return cell.CellType == CellType.Empty ||
               CatBlockType == CatBlockType.Obstacle ||
               CatBlockType == CatBlockType.None;
    }

	public bool IsCanBeLinked()
	{
		// Only treasures are excluded from links.
		return CatBlockType != CatBlockType.Treasure;
	}

    public override string ToString()
    {
        return CatBlockType.ToString();
    }

    public void UpdateView()
    {
        // Exactly one of the five color children stays active, the one matching Color.
        yellow.gameObject.SetActive(Color == CatColor.Yellow);
        red.gameObject.SetActive(Color == CatColor.Red);
        blue.gameObject.SetActive(Color == CatColor.Blue);
        green.gameObject.SetActive(Color == CatColor.Green);
        purple.gameObject.SetActive(Color == CatColor.Purple);

        color.gameObject.SetActive(CatBlockType != CatBlockType.Obstacle && CatBlockType != CatBlockType.Treasure);
        box.gameObject.SetActive(CatBlockType == CatBlockType.CatInBox);

        // Obstacles use "Clew", treasures "KittenGold", others "Kitten" plus the color name, such
        // as "KittenRed".
        sprite.spriteName = CatBlockType == CatBlockType.Obstacle 
            ? "Clew"
            : (CatBlockType == CatBlockType.Treasure ? "KittenGold" : "Kitten" + Color);
        SetHighlighted(IsSuper());
        sprite.gameObject.SetActive(CatBlockType != CatBlockType.None);

        hor.gameObject.SetActive(CatBlockType == CatBlockType.SuperCatHorizontal);
        ver.gameObject.SetActive(CatBlockType == CatBlockType.SuperCatVertical);
        msk.gameObject.SetActive(IsSuper());
    }

    public bool IsSuper()
    {
        return CatBlockType == CatBlockType.SuperCatHorizontal || CatBlockType == CatBlockType.SuperCatVertical;
    }

    public void SetHighlighted(bool isOn)
    {
        // Supers stay highlighted even when isOn is false, so SetHighlighted(false) never dims a
        // super.
        var isHighlighted = isOn || IsSuper();
        color.highlight.gameObject.GetComponent<UISprite>().alpha = isHighlighted ? 1 : 0;
        color.colorEyesSprites.ToList().ForEach(s =>
        {
            s.alpha = isHighlighted ? 1 : 0;
        });
    }

    public void EarTwitching()
    {
        color.earsAnimation.Play("EarTwitching");
    }

    public void RandomEyesBlinkAnimation()
    {
        color.eyesAnimation.Play("EyesBlink");
    }

    public void RandomEyesLookAnimation()
    {
        color.eyesAnimation.Play("EyesLook");
    }

    public void RandomEyesLook2Animation()
    {
        color.eyesAnimation.Play("EyesLook2");
    }

    /// <summary>
    /// Only the main sprite's alpha changes; color children and the label keep theirs.
    /// </summary>
    public void SetAlpha(float f)
    {
        sprite.alpha = f;
    }
}
