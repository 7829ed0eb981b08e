/*
 * Runs an in-scene editor for a ship blueprint whose grid and modGrid are flat arrays indexed by
 * column i plus width times row j. Left-clicking a cell paints the selected module flags,
 * right-clicking clears it, dragging from empty space pans the camera, and the scroll wheel zooms.
 * Keys 1 to 5 pick flags and Space cycles a cell's mod. CheckBuffer keeps an empty one-cell margin
 * around filled cells by growing the grid and rebuilding every EditorCell through
 * RecreateEverything, while TrimShip crops the grid to its filled cells when the application
 * quits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShipBuilding.Modules;
using UnityEngine;
using Data;

public class BlueprintUIHandler : MonoBehaviour
{
	[SerializeField] Data.Blueprint m_editGrid;
	[SerializeField] EditorCell m_emptyShell;

	List<EditorCell> m_cells = new List<EditorCell>();
	Camera m_camera;
	Vector3 m_previousMousePosition;
	bool m_dragging;
	ModuleTypes m_selectedFlags = ModuleTypes.None;

	/// <summary>
	/// Number of non-empty cells, shown as Size; recounted in RecreateEverything and adjusted by
	/// clicks in between.
	/// </summary>
	int m_count = 0;

	private void Start()
	{
		m_camera = Camera.main;
		CheckBuffer();
		RecreateEverything();
	}

	void Update()
	{
		UpdateToggles();

		if(Input.GetAxis("Mouse ScrollWheel") != 0)
		{
			// Scrolling forward lowers the orthographic size, which zooms in.
			m_camera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 150f;
		}
		else if(Input.GetMouseButtonDown(0)) //left click
		{
			m_previousMousePosition = Input.mousePosition;
			// A zero-length ray acts as a point test for whatever collider lies under the cursor.
			var ray = Physics2D.Raycast(m_camera.ScreenToWorldPoint(m_previousMousePosition), Vector2.zero);
			if(ray.collider != null)
			{
				var ec = ray.collider.GetComponent<EditorCell>();
				var cell = m_editGrid.grid[ec.Pos];
				// Only empty-to-filled and filled-to-empty changes move the count; repainting a
				// filled cell with other flags leaves it unchanged.
				if(cell == 0 && m_selectedFlags > 0)
					m_count++;

				if(cell > 0 && m_selectedFlags == 0)
					m_count--;

				ec.Cell = m_selectedFlags;
				m_editGrid.grid[ec.Pos] = ec.Cell;
				// Painting can reach the edge, so the margin is checked after every paint;
				// right-click clears never shrink the grid.
				CheckBuffer();
			}
			else
			{
				// Drag panning only starts when the press misses every cell.
				m_dragging = true;
			}
		}
		else if(Input.GetMouseButtonDown(1)) //right click
		{
			var ray = Physics2D.Raycast(m_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if(ray.collider != null)
			{
				var ec = ray.collider.GetComponent<EditorCell>();
				if(ec.Cell > 0)
					m_count--;

				ec.Cell = ModuleTypes.None;
				m_editGrid.grid[ec.Pos] = ec.Cell;
			}
		}
		else if(Input.GetMouseButton(0) && m_dragging)
		{
			// The camera moves opposite to the mouse at 0.02 world units per pixel, so the grid
			// appears to follow the cursor.
			m_camera.transform.position += (m_previousMousePosition - Input.mousePosition) * 0.02f;
			m_previousMousePosition = Input.mousePosition;
		}
		else if(Input.GetMouseButtonUp(0))
		{
			m_dragging = false;
		}
	}

	/// <summary>
	/// Each key selects its flags, or returns to None if they are already selected; with None
	/// selected, a left click empties a cell.
	/// </summary>
	public void UpdateToggles()
	{
		//1
		if(Input.GetKeyDown(KeyCode.Alpha1))
		{
			if(m_selectedFlags == ModuleTypes.Internal)
				m_selectedFlags = ModuleTypes.None;
			else
				m_selectedFlags = ModuleTypes.Internal;
		}
		//2
		if(Input.GetKeyDown(KeyCode.Alpha2))
		{
			if(m_selectedFlags == ModuleTypes.External)
				m_selectedFlags = ModuleTypes.None;
			else
				m_selectedFlags = ModuleTypes.External;
		}
		//3
		if(Input.GetKeyDown(KeyCode.Alpha3))
		{
			if(m_selectedFlags == ModuleTypes.Engine)
				m_selectedFlags = ModuleTypes.None;
			else
				m_selectedFlags = ModuleTypes.Engine;
		}
		//4
		if(Input.GetKeyDown(KeyCode.Alpha4))
		{
			var bundle = ModuleTypes.External | ModuleTypes.Internal;
			if(m_selectedFlags == bundle)
				m_selectedFlags = ModuleTypes.None;
			else
				m_selectedFlags = bundle;
		}
		//5
		if(Input.GetKeyDown(KeyCode.Alpha5))
		{
			var bundle = ModuleTypes.Engine | ModuleTypes.Internal;
			if(m_selectedFlags == bundle)
				m_selectedFlags = ModuleTypes.None;
			else
				m_selectedFlags = bundle;
		}
		//Space
		if(Input.GetKeyDown(KeyCode.Space))
		{
			var ray = Physics2D.Raycast(m_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if(ray.collider != null)
			{
				var ec = ray.collider.GetComponent<EditorCell>();

				// ModNumber cycles from 0 to Mods.Count; a nonzero value n is stored in modGrid as
				// the single bit 2^(n-1), so mod 3 is stored as 4.
				ec.ModNumber++;
				if(ec.ModNumber > m_editGrid.Mods.Count)
					ec.ModNumber = 0;

				if(ec.ModNumber > 0)
					m_editGrid.modGrid[ec.Pos] = Mathf.FloorToInt(Mathf.Pow(2, ec.ModNumber - 1));
				else
					m_editGrid.modGrid[ec.Pos] = 0;
			}
		}
	}

	/// <summary>
	/// Shrinks the grid to the bounding box of non-empty cells.
	/// </summary>
	public void TrimShip()
	{
		int xMin = 99999, xMax = 0;
		int yMin = 99999, yMax = 0;

		for(int i = 0; i < m_editGrid.width; i++)
		{
			for(int j = 0; j < m_editGrid.height; j++)
			{
				if((int)m_editGrid.grid[i + m_editGrid.width * j] > 0)
				{
					if(i > xMax)
					{
						xMax = i;
					}
					if(j > yMax)
					{
						yMax = j;
					}
					if(i < xMin)
					{
						xMin = i;
					}
					if(j < yMin)
					{
						yMin = j;
					}
				}
			}
		}

		// With no filled cells there are no bounds to trim to, so the grid is left as is.
		if(xMin > xMax)
			return;

		var savedGridCopy = m_editGrid.grid;
		var savedModsCopy = m_editGrid.modGrid;
		int currentHeight = m_editGrid.height;
		int currentWidth = m_editGrid.width;

		// The width terms cancel, leaving xMax - xMin + 1: filled columns 2 to 4 give a width of
		// 3.
		int newWidth = m_editGrid.width - xMin - m_editGrid.width + xMax + 1;
		int newHeight = m_editGrid.height - yMin - m_editGrid.height + yMax + 1;

		m_editGrid.grid = new ModuleTypes[newWidth * newHeight];
		m_editGrid.modGrid = new int[newWidth * newHeight];
		m_editGrid.width = newWidth;
		m_editGrid.height = newHeight;

		// Each kept cell moves down and left by (xMin, yMin) into the smaller grid.
		for(int j = yMin; j < currentHeight; j++)
		{
			if(j < newHeight + yMin)
			{
				for(int i = xMin; i < currentWidth; i++)
				{
					if(i < newWidth + xMin)
					{
						int x = i - xMin;
						int y = j - yMin;
						m_editGrid.grid[x + y * newWidth] = savedGridCopy[i + j * currentWidth];
						m_editGrid.modGrid[x + y * newWidth] = savedModsCopy[i + j * currentWidth];
					}
				}
			}
		}
	}

	/// <summary>
	/// Scans the same bounds as TrimShip, then adds a column or row on each side where a filled
	/// cell touches the edge.
	/// </summary>
	public void CheckBuffer()
	{
		int xMin = 99999, xMax = 0;
		int yMin = 99999, yMax = 0;
		for(int i = 0; i < m_editGrid.width; i++)
		{
			for(int j = 0; j < m_editGrid.height; j++)
			{
				if((int)m_editGrid.grid[i + m_editGrid.width * j] > 0)
				{
					if(i > xMax)
					{
						xMax = i;
					}
					if(j > yMax)
					{
						yMax = j;
					}
					if(i < xMin)
					{
						xMin = i;
					}
					if(j < yMin)
					{
						yMin = j;
					}
				}
			}
		}

		int newWidth = m_editGrid.width;
		int newHeight = m_editGrid.height;
		bool left = false;
		bool bottom = false;

		// A modGrid whose length differs from grid is replaced with zeros before any growth.
		if(m_editGrid.modGrid.Length != m_editGrid.grid.Length)
			m_editGrid.modGrid = new int[newWidth * newHeight];

		if(xMax == m_editGrid.width - 1)
			newWidth += 1;
		if(yMax == m_editGrid.height - 1)
			newHeight += 1;
		// Growing on the left or bottom also shifts every existing cell by one; for example, a
		// filled cell at column 0 of a 5-wide grid ends up at column 1 of a 6-wide grid.
		if(xMin == 0)
		{
			newWidth += 1;
			left = true;
		}
		if(yMin == 0)
		{
			newHeight += 1;
			bottom = true;
		}

		if(newWidth > m_editGrid.width || newHeight > m_editGrid.height)
		{
			var savedGridCopy = m_editGrid.grid;
			var savedModsCopy = m_editGrid.modGrid;
			int oldWidth = m_editGrid.width;
			int oldHeight = m_editGrid.height;

			m_editGrid.width = newWidth;
			m_editGrid.height = newHeight;
			m_editGrid.grid = new ModuleTypes[newWidth * newHeight];
			m_editGrid.modGrid = new int[newWidth * newHeight];

			for(int j = 0; j < oldHeight; j++)
			{
				if(j < newHeight)
				{
					for(int i = 0; i < oldWidth; i++)
					{
						if(i < newWidth)
						{
							int x = i;
							int y = j;
							if(bottom)
								y += 1;
							if(left)
								x += 1;
							m_editGrid.grid[x + y * newWidth] = savedGridCopy[i + j * oldWidth];
							m_editGrid.modGrid[x + y * newWidth] = savedModsCopy[i + j * oldWidth];
						}
					}
				}
			}
			// Only a resize rebuilds the cells; otherwise the clicked EditorCell was already
			// updated in place.
			RecreateEverything();
		}
	}

	private void OnApplicationQuit()
	{
		// The margin added while editing is removed from the grid at exit.
		TrimShip();
	}

	/// <summary>
	/// Every cell object is destroyed and rebuilt at 1.3-unit spacing, with Pos holding its flat
	/// index back into the grid.
	/// </summary>
	public void RecreateEverything()
	{
		m_count = 0;
		for(int i = 0; i < m_cells.Count; i++)
		{
			Destroy(m_cells[i].gameObject);
		}
		m_cells.Clear();

		float size = 1.3f;
		for(int i = 0; i < m_editGrid.width; i++)
		{
			for(int j = 0; j < m_editGrid.height; j++)
			{
				var cell = Instantiate(m_emptyShell, new Vector3(i * size, j * size), new Quaternion());
				var cellType = m_editGrid.grid[i + m_editGrid.width * j];
				var cellMod = m_editGrid.modGrid[i + m_editGrid.width * j];
				cell.Cell = cellType;
				// Inverts the bit stored by Space: modGrid 4 gives floor(log2 4) = 2, so ModNumber
				// 3; zero maps to 0 without using the log.
				int exp = Mathf.FloorToInt(Mathf.Log(cellMod, 2));
				cell.ModNumber = cellMod == 0 ? 0 : exp + 1;
				cell.Pos = i + m_editGrid.width * j;
				m_cells.Add(cell);
				if(cellType > 0)
					m_count++;
			}
		}
	}

	private void OnGUI()
	{
		// Shows the key legend, the current selection and the filled-cell count.
		GUI.Box(new Rect(0f, 0f, Screen.width, Screen.height * 0.07f), "1 = " + ModuleTypes.Internal + " 2 = " + ModuleTypes.External + " 3 = " + ModuleTypes.Engine +
																		" 4 = " + ModuleTypes.Internal + "/" + ModuleTypes.External +
																		" 5 = " + ModuleTypes.Internal + "/" + ModuleTypes.Engine);
		GUI.Box(new Rect(0, Screen.height * 0.07f, 130, 50f), "Selected:\r\n " + m_selectedFlags);
		GUI.Box(new Rect(0f, 260f, 130, 50f), "Size: " + m_count);
	}
}
