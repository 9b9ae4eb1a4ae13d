/*
 * Serializable level setup: goal, score goal, move count and weights for each cat color and super
 * direction.
 */
using System;

namespace Assets.Scripts.Domain
{
    [Serializable]
    public class PuzzleSettings
    {
        public string name;
        public string tutorial;

        public PuzzleType type;

        public int goal; 
        public int scoreGoal;

        public int moves;

        /// <summary>
        /// Color weights all default to 100, so unless a level overrides them the five colors weigh
        /// the same.
        /// </summary>
        public int red = 100;
        public int green = 100;
        public int blue = 100;
        public int purple = 100;
        public int yellow = 100;

        /// <summary>
        /// Direction weights also default to 100, making horizontal and vertical supers equally
        /// weighted by default.
        /// </summary>
        public int superVertical = 100;
        public int superHorizontal = 100;


        public int GetColorWeight(CatColor color)
        {
            switch (color)
            {
                case CatColor.Red:
                    return red;
                case CatColor.Green:
                    return green;
                case CatColor.Blue:
                    return blue;
                case CatColor.Purple:
                    return purple;
                case CatColor.Yellow:
                    return yellow;
                // Any value outside the five colors throws instead of returning a weight.
                default:
                    throw new ArgumentOutOfRangeException("color");
            }
        }
        public int GetSuperDirectionWeight(CatBlockType catBlockType)
        {
            switch (catBlockType)
            {
                case CatBlockType.SuperCatHorizontal:
                    return superHorizontal;
                case CatBlockType.SuperCatVertical:
                    return superVertical;
                // Only the two super types have a weight; every other block type throws.
                default:
                    throw new ArgumentOutOfRangeException("catBlockType");
            }


        }
    }
}
