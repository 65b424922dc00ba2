/*
 * Lays out child transforms on a grid that fills a Width by Height rectangle centred on this
 * element. Each item records a column and row, and the column and row counts grow to the largest
 * index plus one. Only Clear and DestroyAll reset them. Every add re-runs UpdateLayout, which also
 * drops cells whose object was destroyed or moved to another parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGridLayout : NUIElement
{
    private class Cell
    {
        public int row, col;
        public Transform obj;
    };

    public float Width;
    public float Height;

    private int _colCount = 0;
    private int _rowCount = 0;

    LinkedList<Cell> _cells = new LinkedList<Cell>();

    public int colCount        { get {return _colCount;} }
    public int rowCount        { get {return _rowCount;} }

    public int itemsCount       { get { return _cells.Count; } }

    public void AddItemInRow(GameObject item, int row = 0)
    {
        // colCount is one past the largest column used so far, so the item takes the next column
        // of the given row.
        AddItem(item, colCount, row);
    }
    
    public void AddItemInCol(GameObject item, int col = 0)
    {
        AddItem(item, col, rowCount);
    }

    public void AddItem(GameObject item, int col, int row)
    {
        AddItem(item.transform, col, row);
    }

    public void AddItem(Transform item, int col, int row)
    {
        // Adopts the item only if it is not already a child, because UpdateLayout discards cells
        // whose parent differs.
        if (item.parent != cachedTransform)
            Util.SetParentAndReset(item, cachedTransform);

        var cell = new Cell();
        cell.obj = item;
        cell.row = row;
        cell.col = col;

        // Indices may skip values; the unused cells stay empty but still take space.
        _rowCount = Mathf.Max(_rowCount, row + 1);
        _colCount = Mathf.Max(_colCount, col + 1);

        _cells.AddLast(cell);
        UpdateLayout();
    }

    public void UpdateLayout()
    {
        LinkedListNode<Cell> node = _cells.First;
        while (node is LinkedListNode<Cell>)
        {
            // Takes the next node before a possible Remove, so the walk goes on after dropping a
            // stale cell.
            LinkedListNode<Cell> next = node.Next;
            Cell c = node.Value;

            // check validity
            if (c.obj == null || c.obj.parent != cachedTransform)
            {
                _cells.Remove(node);
                node = next;
                continue;
            }


            // With Width 300 and 3 columns, w is 100, so column 0 sits at x -100 and column 2 at x
            // 100. Row y is negated, so rows run downward.
            float w = Width / _colCount;
            float h = Height / _rowCount;
            float x = w * (c.col + 0.5f) - Width * 0.5f;
            float y = h * (c.row + 0.5f) - Height * 0.5f;
            
            c.obj.localPosition = new Vector3(x, -y, 0);

            node = next;
        }
    }
    

    public void DestroyAll()
    {
        foreach (var c in _cells)
        {
            if (c.obj != null)
                GameObject.Destroy(c.obj.gameObject);
        }
        // Clear forgets the cells and resets both counts to zero.
        Clear();
    }

    public void Clear()
    {
        _cells.Clear();
        _colCount = 0;
        _rowCount = 0;
    }

    public void SetMaxSizeForUISimpleButtons()
    {
        // Uses the same cell size as UpdateLayout, so each UISimpleButton is resized to exactly
        // its cell.
        float w = Width / _colCount;
        float h = Height / _rowCount;
        foreach (var c in _cells)
        {
            var button = c.obj.GetComponent<UISimpleButton>();
            if (button != null)
                button.SetSize(w,h);
        }
    }
}
