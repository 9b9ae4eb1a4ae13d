/*
 * Declares the game's domain enums: board border pieces, block kinds, cat colours, cell kinds and
 * puzzle goals, plus, in a second namespace, the screen states of a game flow.
 */
using Assets.Scripts.Domain;
using Assets.Scripts.Domain.Tutorial;
using UnityEngine;

namespace Assets.Scripts.Domain
{
    public enum BorderType
    {
        Left, Right, Up, Down,
        LeftDownOut,
        LeftUpOut,
        RightDownOut,
        RightUpOut,

        LeftDownIn,
        LeftUpIn,
        RightDownIn,
        RightUpIn
    }

    public enum CatBlockType
    {
        Cat,
        Obstacle,
        Treasure,
        CatInBox,
        SuperCatVertical,
        SuperCatHorizontal,

        /// <summary>
        /// None comes last, so the real block kinds keep the values 0 to 5.
        /// </summary>
        None
    }

    public enum CatColor
    {
        Red,
        Green,
        Blue,
        Purple,
        Yellow
    }


    public enum CellType
    {
        Normal,
        Slime,
        Empty
    }

    public enum PuzzleType
    {
        GetScore,
        RemoveBoxes,
        RemoveObstacles,
        RemoveDirt,
        PutDownTreasure,
    }
}


namespace StayingAliveContexts
{
    /// <summary>
    /// Explicit values fix each state's number, from 0 to 4.
    /// </summary>
    public enum GameState
    {
        MainMenu = 0,
        Settings = 1,
        Game = 2,
        Paused = 3,
        GameOver = 4
    }
}
