using System.Collections.Generic;
using System.IO;

/// <summary>
/// A level: the tile code of every cell, the cells each button works on, and where each mover
/// pad slides to.
/// </summary>
public class Map {

    public Dictionary<IntVector2, int> grid = new Dictionary<IntVector2, int>();
    // Bridge button to its bridge pads, teleport button to its destination cells, mover button to
    // its mover pads.
    public Dictionary<IntVector2, HashSet<IntVector2>> connections = new Dictionary<IntVector2, HashSet<IntVector2>>();
    // Mover pad cell to the Empty cell it slides to.
    public Dictionary<IntVector2, IntVector2> movers = new Dictionary<IntVector2, IntVector2>();

    public int getGrid(IntVector2 xy) {
        int t;
        if (grid.TryGetValue(xy, out t))
            return t;
        return BloxType.Empty;
    }

    public HashSet<IntVector2> getStarts() {
        return cellsOf(BloxType.StartPad);
    }

    public HashSet<IntVector2> getEnds() {
        return cellsOf(BloxType.EndPad);
    }

    private HashSet<IntVector2> cellsOf(int t) {
        HashSet<IntVector2> cells = new HashSet<IntVector2>();
        foreach (KeyValuePair<IntVector2, int> e in grid) {
            if (e.Value == t)
                cells.Add(e.Key);
        }
        return cells;
    }

    /// <summary>
    /// Rows of space-separated tile codes, one row per map y from 0, then one line per connection
    /// ("link bx,by x,y x,y") and per mover ("mover x,y x,y").
    /// </summary>
    public static Map loadMap(string filename) {
        Map map = new Map();
        int y = 0;
        foreach (string line in File.ReadAllLines(filename)) {
            string[] words = line.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "link") {
                HashSet<IntVector2> cells = new HashSet<IntVector2>();
                for (int i = 2; i < words.Length; i++)
                    cells.Add(cell(words[i]));
                map.connections[cell(words[1])] = cells;
            } else if (words[0] == "mover") {
                map.movers[cell(words[1])] = cell(words[2]);
            } else {
                for (int x = 0; x < words.Length; x++)
                    map.grid[new IntVector2(x, y)] = int.Parse(words[x]);
                y++;
            }
        }
        return map;
    }

    private static IntVector2 cell(string word) {
        string[] xy = word.Split(',');
        return new IntVector2(int.Parse(xy[0]), int.Parse(xy[1]));
    }
}
