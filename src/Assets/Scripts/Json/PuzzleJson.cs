/*
 * Holds a puzzle as plain data. The constructor with arguments turns the cat grid and the cell
 * grid into string grids through CloneToStrings and keeps the settings as given. The empty
 * constructor leaves all three properties unset, to be assigned afterwards.
 */
using Assets.Scripts.Domain;

namespace Assets.Scripts.Json
{
    public class PuzzleJson
    {
        public PuzzleJson()
        {
            
        }

        public PuzzleJson(Array2D<CatController> puzzleArray2D, Array2D<Cell> cellArray2D, PuzzleSettings settings)
        {
            Array2D = puzzleArray2D.CloneToStrings();
            CellArray2D = cellArray2D.CloneToStrings();
            Settings = settings;
        }

        public Array2D<string> Array2D { get; set; }

        public Array2D<string> CellArray2D { get; set; }

        public PuzzleSettings Settings { get; set; }
    }
}
