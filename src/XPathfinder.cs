/*
 * Builds, loads and saves a grid of walkable tiles with heights and zone flags, and answers route
 * requests over it with an A* search. The grid comes from a TextAsset in Awake through ImportData,
 * or from downward sphere casts in CreateDataByRaycast, and ExportData packs it back into flag
 * bytes and heights. PathFind snaps the start and end points to walkable tiles, expands neighbours
 * from a binary min-heap keyed on F, walks the parent chain back, passes it to
 * PathLineOptimization.PathFloyd, and hands the world points to a callback. The search state
 * (open, closed and heap lists, start, end and current node) lives in shared fields, so one search
 * runs at a time, and the open and closed lists must be sized by ImportData before the first
 * PathFind. DynamicMapEdit and DynamicRedoMapEdit switch tiles off and back on at runtime.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// Class responsible for searching the map
// for the best path from the start point
// to the target. 

[ExecuteInEditMode]
public class XPathfinder : MonoBehaviour
{ 
    // instance variable
    private static XPathfinder instance;

    public int sceneID;

    /// <summary>
    /// Indexed [column, row], that is [x, z]; tile (x, z) has its centre at MapStartPosition plus
    /// (x + 0.5) and (z + 0.5) times Tilesize, and its ID is z * numCols + x.
    /// </summary>
    [HideInInspector]
    public XNode[,] Map; // holds the node objects

    [HideInInspector]
    public int numCols; // number of columns in the map
    [HideInInspector]
    public int numRows; // number of rows in the map

    /// <summary>
    /// Read once in Awake and turned into the grid through XAstarData and ImportData; when it is
    /// left empty the grid stays unset until ImportData or CreateDataByRaycast runs.
    /// </summary>
    public TextAsset mapAssetData;
    // asset containing
    // the map data 

    public Vector2 MapStartPosition;
    // (x, z) value, map start position
    // on the ground bottom-left corner

    public Vector2 MapEndPosition;
    // (x, z) value, map end position
    // on the ground top-right corner 

    // value for grid cube size
    public float Tilesize = 0.5f;
    // public value to adjust heuristic performance 
    public int HeuristicAggression = 8;
    // public value for the default height of the map
    public float DefaultHeight = 2000f;
    // value to check if we are allowed to search diagonally
    public bool MoveDiagonal = true;

    /// <summary>
    /// Only CreateDataByRaycast reads this mask: a top hit on one of these layers makes the tile
    /// unwalkable.
    /// </summary>
    public LayerMask notWalkableLayer;
    // layers whose hits mark a node as not walkable

    public bool DrawMapInEditor;
 
    // public property for the instance
    public static XPathfinder Instance
    {
        get { return instance; }
        set { instance = value; }
    }

    // private function setting up
    // when the script is initialized 
    void Awake()
    {
        // The last XPathfinder to run Awake becomes the shared instance; because of
        // ExecuteInEditMode this also happens in the editor.
        instance = this; // set the instance value

        // The asset's bytes go into a ByteArrayEx buffer, XAstarData parses them, and ImportData
        // builds the grid and the search lists from the result.
        if (mapAssetData != null)
        {
            byte[] data = mapAssetData.bytes;
            ByteArrayEx bte = new ByteArrayEx(10000000);
            bte.InitBytesArray(data, data.Length);
            XAstarData astarData = new XAstarData();
            astarData.read(bte);
            ImportData(astarData);
            // The buffer is handed to the object pool after parsing, so nothing may keep a
            // reference to it past this point.
            ObjPoolManager<ByteArrayEx>.ReleaseObj(bte);
        }
    }

    void OnDestroy()
    {
        // Clears the shared instance only when it still points here, so destroying an older
        // pathfinder leaves a newer one in place.
        if (instance == this)
            instance = null;
    }
        
    /// <summary>
    /// Same bounds check as GetNode, but against any node array passed in; returns null for a null
    /// array or an index outside it.
    /// </summary>
    protected XNode GetNodeRef(int x, int z, XNode[,] nodes)
    {
        // First check if we are out of bounds
        // if yes, just return null
        if (nodes == null || x < 0 || z < 0
          || x > nodes.GetLength(0) - 1
          || z > nodes.GetLength(1) - 1)
        {
            return null;
        }
        else
        {
            // If everything's ok, we return the
            // node in the map array [x, z]
            return nodes[x, z];
        }
    } 



    /// <summary>
    /// Rebuilds the grid from scene colliders. MapStartPosition and MapEndPosition are cut to whole
    /// numbers first, so a fractional map corner moves the grid. The open and closed lists are not
    /// created here, so PathFind still needs ImportData or SetListsSize before it runs.
    /// </summary>
    public void CreateDataByRaycast()
    {
        int startX = (int)MapStartPosition.x; // set starting (x) point
        int startZ = (int)MapStartPosition.y; // set starting (z) point
        int endX = (int)MapEndPosition.x; // set ending (x) point
        int endZ = (int)MapEndPosition.y; // set ending (z) point
 
        int xDistance = endX - startX; // calculate x distance to be covered
        int zDistance = endZ - startZ; // calculate z distance to be covered

        // Example: start 0 and end 100 with Tilesize 0.5 gives 200 columns; a remainder shorter
        // than one tile is dropped by the int cast.
        int xSize = (int)(xDistance / Tilesize); // calculate number of columns
        int zSize = (int)(zDistance / Tilesize); // calculate number of rows

        numCols = xSize; // set number of columns
        numRows = zSize; // set number of rows

        Map = new XNode[xSize, zSize]; // set the map with the calculated sizes
        // now we have the number of columns and rows of the map, we use them to create
        // new nodes in order to fully cover the area of the map, so we don't have
        // any empty space left on the map

        for (int z = 0; z < zSize; z++)
        {
            for (int x = 0; x < xSize; x++)
            {
                // center of the tile
                float xPos = startX + (x * Tilesize) + (Tilesize / 2);
                float zPos = startZ + (z * Tilesize) + (Tilesize / 2);
                // Row-major ID: with xSize 200, tile (3, 2) gets 2 * 200 + 3 = 403, the same
                // layout ImportData uses to index tiles and heights.
                int id = (z * xSize) + x;

                RaycastHit[] hits;
                // get all the hits from the raycasts

                int validLayer =
                    (1 << LayerMask.NameToLayer("Walkable")) |
                    (1 << LayerMask.NameToLayer("NotWalkable"));

                // A thin sphere (radius Tilesize / 16) is cast from 100 units above DefaultHeight
                // straight down for 200 units, against the Walkable and NotWalkable layers only,
                // so ground below DefaultHeight - 100 is never found.
                hits = Physics.SphereCastAll(new Vector3(xPos, DefaultHeight + 100, zPos),
                    Tilesize / 16, Vector3.down, 200, validLayer);

                bool noGround = true;

                float yMin = float.NegativeInfinity;
                float notWalkableMinY = float.MaxValue;
                // The highest hit decides the tile: each hit above the best height so far replaces
                // the node, unwalkable when its layer is in notWalkableLayer and walkable
                // otherwise. Hits are not sorted, so the comparison with yMin is what selects the
                // top one.
                foreach (var hit in hits)
                {
                    int bit = 1 << hit.transform.gameObject.layer;
                    if ((bit & notWalkableLayer) == bit)
                    {
                        if (hit.point.y > yMin)
                        {
                            Map[x, z] = new XNode(x, z, hit.point.y, id, xPos, zPos, false, null);
                            noGround = false;
                            yMin = hit.point.y;
                        }
                    }
                    else
                    {
                        if (hit.point.y > yMin)
                        {
                            Map[x, z] = new XNode(x, z, hit.point.y, id, xPos, zPos, true, null);
                            noGround = false;
                            yMin = hit.point.y;
                        }
                        // Despite its name, this keeps the lowest height among hits whose layer is
                        // not in notWalkableLayer; it only serves as a marker that such a hit
                        // exists.
                        notWalkableMinY = Mathf.Min(notWalkableMinY, hit.point.y);
                    }
                }

                // A column with no hits becomes an unwalkable tile at DefaultHeight. A tile whose
                // top hit is blocked but which also had an open-layer hit below is moved to
                // DefaultHeight as well; a tile blocked with no open hit keeps the blocker's
                // height.
                if (noGround)
                {
                    Map[x, z] = new XNode(x, z, DefaultHeight, id, xPos, zPos, false, null);
                }
                else if (!Map[x, z].walkable)
                {
                    if (notWalkableMinY != float.MaxValue)
                        Map[x, z].yCoord = DefaultHeight;
                }
            }
        } 
    }

    /// <summary>
    /// Casts down from 2000 units above the point over 2500 units on the Walkable and Default
    /// layers and returns the first surface hit; on a miss succ is false and the input point comes
    /// back unchanged.
    /// </summary>
    public Vector3 GetHiPoint(Vector3 hitPoint, out bool succ)
    {
        Vector3 start = new Vector3(hitPoint.x, hitPoint.y + 2000, hitPoint.z);
        RaycastHit hit;
        int layerMask = (1 << LayerMask.NameToLayer("Walkable")) | (1 << LayerMask.NameToLayer("Default"));
        if (Physics.Raycast(start, Vector3.down, out hit, 2500, layerMask))
        {
            succ = true;
            return hit.point;
        }
        succ = false;
        return hitPoint;
    }

    /// <summary>
    /// Sets the map corners from the data's offset and size (the end corner is offset plus count
    /// times Tilesize), forces diagonal movement on, and sizes the search lists to the tile count.
    /// </summary>
    public void ImportData(XAstarData astarData)
    {
        MapStartPosition.x = astarData.offsetx;
        MapStartPosition.y = astarData.offsetz;    
        int startX = (int)MapStartPosition.x; // set starting (x) point
        int startZ = (int)MapStartPosition.y; // set starting (z) point
        int xSize = astarData.width; // calculate number of columns
        int zSize = astarData.height; // calculate number of rows
        MapEndPosition.x = astarData.offsetx + xSize * Tilesize;
        MapEndPosition.y = astarData.offsetz + zSize * Tilesize;
        numCols = xSize; // set number of columns
        numRows = zSize;// set number of rows
        MoveDiagonal = true;
        int size = xSize * zSize;
   
       // The open and closed lists are created only here, so PathFind cannot run before a grid has
       // been imported.
       SetListsSize(size); // init lists

        // The built array is stored back on astarData, so importing the same XAstarData again
        // reuses that one array; walkable changes made later by DynamicMapEdit are then shared by
        // everything holding it.
        if (astarData.Map == null)
        {
            Map = new XNode[xSize, zSize];
            for (int z = 0; z < zSize; z++)
            {
                for (int x = 0; x < xSize; x++)
                {
                    float xPos = startX + (x * Tilesize) + (Tilesize / 2);
                    float zPos = startZ + (z * Tilesize) + (Tilesize / 2);
                    int id = (z * xSize) + x;

                    float height = astarData.heights[id];

                    // A stored height of exactly 0 is read as missing and replaced by
                    // DefaultHeight; every tile starts unwalkable and only the flag bits below
                    // turn properties on.
                    XNode node = new XNode(x, z, height == 0 ? DefaultHeight : height, id, xPos, zPos, false, null);
                    node.flag = astarData.tiles[id];
                    // Bit 0x01 marks walkable, 0x02 isSecurity, 0x04 isPK and 0x08
                    // isOnlyPlayerSecurity; the whole byte is also kept in node.flag. Example:
                    // 0x05 gives a walkable PK tile.
                    if ((astarData.tiles[id] & 0x01) == 0x01)
                        node.walkable = true;
                    if ((astarData.tiles[id] & 0x02) == 0x02)
                        node.isSecurity = true;
                    if ((astarData.tiles[id] & 0x04) == 0x04)
                        node.isPK = true;
                    if ((astarData.tiles[id] & 0x08) == 0x08)
                        node.isOnlyPlayerSecurity = true;

                    Map[x, z] = node;
                }
            }
            astarData.Map = Map;
        }
        else
        {
            Map = astarData.Map;
        }
    }

    /// <summary>
    /// Packs the current grid into a new XAstarData: one flag byte and one height per tile in the
    /// same row-major order ImportData reads. astarName must parse as an int, otherwise int.Parse
    /// throws.
    /// </summary>
    public XAstarData ExportData(string astarName)
    { 
        XAstarData astarData = new XAstarData();

        astarData.id = int.Parse(astarName);
        // Width and height are cast to ushort, so a grid over 65535 tiles on either side would
        // wrap.
        astarData.width = (ushort)numCols;
        astarData.height = (ushort)numRows;
        astarData.offsetx = MapStartPosition.x;
        astarData.offsetz = MapStartPosition.y;

        astarData.tiles.Clear();  

        byte walkableBit = 0x01;//  0000 0001
        byte secutrityBit = 0x02;// 0000 0010
        byte pkBit = 0x04;// 0000 0100
        byte onlyPlayerSecutrityBit = 0x08;// 0000 1000 

        for (int z = 0; z < astarData.height; z++)
        {
            for (int x = 0; x < astarData.width; x++)
            {
                XNode tile = GetNode(x, z);   
                byte tileBit = 0;
                // Each line clears one bit and sets it from the node; since tileBit starts at 0
                // the result is just the OR of the four flags. Example: walkable and isSecurity
                // give 0x03. Bits of node.flag other than these four are not written back.
                tileBit = (byte)((tileBit & ~walkableBit) | (tile.walkable ? walkableBit : 0));
                tileBit = (byte)((tileBit & ~secutrityBit) | (tile.isSecurity ? secutrityBit : 0));
                tileBit = (byte)((tileBit & ~pkBit) | (tile.isPK ? pkBit : 0));
                tileBit = (byte)((tileBit & ~onlyPlayerSecutrityBit) | (tile.isOnlyPlayerSecurity ? onlyPlayerSecutrityBit : 0));

                astarData.tiles.Add(tileBit);
                astarData.heights.Add(tile.yCoord);
            }
        }

        ByteArrayEx bte = new ByteArrayEx(10000000);
        astarData.write(bte); 
        return astarData;
    } 

    /// <summary>
    /// 设置open 和 close 队列的大小
    /// </summary>
    /// <param name="size"></param>
    void SetListsSize(int size)
    { 
        // Both lists are sized to the tile count because they are keyed by tile ID, which runs
        // from 0 to width * height - 1.
        openList = new HashSetList<XNode>(size);
        closedList = new HashSetList<XNode>(size);
    } 
	
    // LISTS

    List<XNodeSearch> sortedOpenList = new List<XNodeSearch>();
    // the list with searched nodes, waiting to be processed
    // and selected for the final path

    HashSetList<XNode> openList;
    // open node list
    HashSetList<XNode> closedList;
    // closed node list

    int maxSearchRounds;
    // max times the search algorithm loops

    // OBJECTS

    XNode startNode; // start node object
    /// <summary>
    /// endNode and startNode are pooled copies of map tiles, not the tiles themselves; the previous
    /// endNode is returned to the pool at the start of the next PathFind.
    /// </summary>
    XNode endNode; // end node object
	/// <summary>
	/// Shared with NeighbourCheck and NonDiagonalNeighborCheck, which read its position, G and
	/// parent while expanding.
	/// </summary>
	XNode currentNode = null; // the node being currently processed

	/// <param name="cutNodeCount">期望截取的点个数</param> 
	public void PathFind(Vector3 startPos, Vector3 endPos,  Action<List<Vector3>> listMethod, int cutNodeCount = 0 )
	{
		#region release the last endNode
		// The previous search's end node is only released here, at the start of the next search.
		if (endNode != null)
		{
			ObjPoolManager<XNode>.ReleaseObj(endNode);
			endNode = null;
		}
		#endregion
		#region 清空队列
		// Clears state left by the previous search, including entries left in the heap when that
		// search ended at the target.
		openList.Dispose();
		closedList.Dispose();
		ObjPoolManager<XNodeSearch>.DiposeList(sortedOpenList);
		#endregion  

		// Every exit below calls listMethod exactly once and then releases this list to ListPool,
		// so a callback that keeps the points must copy them rather than hold the list. A failed
		// search hands over an empty list.
		List<Vector3> pathRes = ListPool<Vector3>.Claim();

		bool end_walkable = true;
		bool agressive_search = false;

		// The start must fall on a walkable tile; the end may also shift to the first walkable
		// tile in the 5 by 5 square around it.
		SetStartAndEndNode(startPos, endPos); // check the closest nodes to the start and end in the map

		// if the starting node equals to null, we skip the searching (endNode may be null)
		if (startNode != null )
		{
			// When nothing walkable lies within two tiles of the end, FindEndNode widens the
			// search ring by ring; end_walkable becomes false, which later turns off the
			// end-trimming step.
			if (endNode == null)
			{
				end_walkable = false;
				FindEndNode(endPos); // get closest nodes from start to end position
				if(endNode == null)
				{
					maxSearchRounds = 0;
					listMethod.Invoke(pathRes);
					ObjPoolManager<XNode>.ReleaseObj(startNode);
					ListPool<Vector3>.Release(pathRes);
					return;
				}

			}

			// The start node goes into the open list before its heap entry, because BHInsertNode
			// looks the node up by ID to record its heap slot.
			openList.Add(startNode.ID, startNode); // add the node to the open list
			XNodeSearch ns = ObjPoolManager<XNodeSearch>.GetObj();
			ns.Reset(startNode.ID, startNode.F);
			BHInsertNode(ns);

			bool pathFound = false; // initialize a loop controller variable
									// LOOP
			while (!pathFound)
			{ 
				// control to avoid empty list encounter
				if (sortedOpenList.Count == 0)
				{
					// An empty heap means every reachable tile was closed without reaching
					// endNode, so the callback gets an empty list.
					print("Empty Openlist, closedList");
					listMethod.Invoke(pathRes);
					ListPool<Vector3>.Release(pathRes);
					return;
				}

				// 取出 当前weight最小 的点
				int id = BHGetLowest(); 
				// The heap gives the ID with the lowest F; the node itself comes from the open
				// list, moves to the closed list and has its open entry overwritten with null,
				// which is what OnOpenList tests for. Tiles are matched by ID throughout, since
				// search nodes are pooled copies.
				currentNode = openList.Get(id);
				closedList.Add(currentNode.ID, currentNode);
				// remove from the open list
				openList.Add(id, null);

				// Check if found the target node,
				// if yes we do have a resulting path so we End The Show!!
				if (currentNode.ID == endNode.ID)
					pathFound = true;

				// if not, we continue to search around
				else
				{
					// agressive_search is passed on as the flag that lets tiles with
					// dynamicSetCount above 0 count as open.
					if (MoveDiagonal)
						// search all 8 adjactent node to the cirrent one
						NeighbourCheck(agressive_search);
					else
						// search the 4 adjactent node to the cirrent one
						NonDiagonalNeighborCheck(agressive_search);
				} // end of NeighbourCheck
			}

            // 寻路成功，找到路径，生成路径
            List<XNode> nodes = ListPool<XNode>.Claim();
            // Walks the parent chain back from the end node; the start node has no parent, so it
            // is left out and the list runs from the end back to the tile after the start.
            while (currentNode.parent != null)
			{
                nodes.Add(currentNode);
				currentNode = currentNode.parent;
            }

            XNode finalEndNode = endNode;
            // Drops up to cutNodeCount entries from the end side of the route while keeping at
            // least one, and moves finalEndNode along. Example: end-first list [E, A, B] with
            // cutNodeCount 1 becomes [A, B].
            while (nodes.Count > 1 && cutNodeCount > 0)
            {
                nodes.RemoveAt(0);
                cutNodeCount--;
                finalEndNode = nodes[0];
            } 
            nodes.Reverse();

			// After reversing, the list runs from start to end, the order PathFloyd receives it
			// in.
			PathLineOptimization.PathFloyd(nodes);

            for ( int i = 0  ; i < nodes.Count; i++ )
            {
                XNode node = nodes[i]; 
                pathRes.Add(new Vector3(node.xCoord, node.yCoord, node.zCoord));
 			}

			ListPool<XNode>.Release(nodes);


            // 设置路径起始点和终点的高度
            XNode cur_start_node = GetNodeByWorldPoint(startPos.x, startPos.z);
            // When startPos lies on the start tile, the first point is moved to startPos's exact x
            // and z at the start tile's height, replacing the tile centre.
            if(pathRes.Count > 0 && cur_start_node != null && cur_start_node.ID == startNode.ID)
            {
                pathRes[0] = new Vector3(startPos.x, startNode.yCoord, startPos.z);
            }
            XNode cur_end_node = GetNodeByWorldPoint(endPos.x, endPos.z);
            if (pathRes.Count > 0 && cur_end_node != null && cur_end_node.ID == finalEndNode.ID)
            {
                pathRes[pathRes.Count-1] = new Vector3(endPos.x, cur_end_node.yCoord, endPos.z);
            }

			if (pathRes.Count > 2)
			{
				if (end_walkable)
				{   // PathFind Optimizer
					// Drops the second-to-last point when the last point is nearer to the
					// third-to-last than that point is to the second-to-last. Example: distances 1
					// against 2 remove it; this only runs when the requested end was walkable.
					if (Vector3.Distance(pathRes[pathRes.Count - 1], pathRes[pathRes.Count - 3]) <
					   Vector3.Distance(pathRes[pathRes.Count - 3], pathRes[pathRes.Count - 2]))
					{
						pathRes.RemoveAt(pathRes.Count - 2);
					}

					// Likewise drops the first point when the second point is nearer to startPos
					// than the first point is to the second.
					if (Vector3.Distance(pathRes[1], startPos) < Vector3.Distance(pathRes[0], pathRes[1]))
					{
						pathRes.RemoveAt(0);
					}
				}
			}
			// Resets the ring counter that FindEndNode increments, so the next search's end lookup
			// starts with a full budget of rounds.
			maxSearchRounds = 0;
			listMethod.Invoke(pathRes);
		}
		else
		{
			maxSearchRounds = 0;
			listMethod.Invoke(pathRes);
        }
		ListPool<Vector3>.Release(pathRes);
	}



    /// <summary>
    /// Start only takes its own tile (around 0); end also accepts the first walkable tile in a 5 by
    /// 5 square (around 2). Both return pooled copies or null.
    /// </summary>
    void SetStartAndEndNode(Vector3 start, Vector3 end)
    {
        startNode = FindClosestNode(start, 0);
        endNode = FindClosestNode(end , 2);
    }

    /// <summary>
    /// Uses the same world-to-grid conversion as FindClosestNode and returns false for positions
    /// outside the grid.
    /// </summary>
    bool IsTheClosestNodeWalkable(Vector3 pos)
    {
        // calculating the closest node's position in (x,z) value
        int x = MapStartPosition.x < 0 ?
            Mathf.FloorToInt((pos.x + Mathf.Abs(MapStartPosition.x)) / Tilesize) :
            Mathf.FloorToInt((pos.x - MapStartPosition.x) / Tilesize);
        int z = MapStartPosition.y < 0 ?
            Mathf.FloorToInt((pos.z + Mathf.Abs(MapStartPosition.y)) / Tilesize) :
            Mathf.FloorToInt((pos.z - MapStartPosition.y) / Tilesize);

        // avoid going out of the array bounds
        if (x < 0 || z < 0 || x > Map.GetLength(0) - 1 || z > Map.GetLength(1) - 1)
            return false; // return false if the 'calculated' start position does not exist in Map

        // getting the node object we applied differently through the code
        XNode node = Map[x, z];

        return node.walkable ;
    } 

    // just a reference system to access the nodes in the map array
    // given x and z (y) values with a function
    public XNode GetNode(int x, int z)
    {
        // Returns null for an unset map or a column or row outside the grid; otherwise returns the
        // map's own node, not a copy.
        if (Map == null || x < 0 || z < 0
          || x > Map.GetLength(0) - 1
          || z > Map.GetLength(1) - 1)
        {
            return null;
        }
        else
        {
            return Map[x, z];
        }
    }

    /// <summary>
    /// Both branches compute (world - MapStartPosition) / Tilesize and floor it. Example: start
    /// -50, Tilesize 0.5, x -49.3 gives 0.7 / 0.5 = 1.4, so column 1; null when the position falls
    /// outside the grid.
    /// </summary>
    public XNode GetNodeByWorldPoint(float x, float z)
    {
        // calculating the closest node's position in (x,z) value
        int xx = MapStartPosition.x < 0 ?
            Mathf.FloorToInt((x + Mathf.Abs(MapStartPosition.x)) / Tilesize) :
            Mathf.FloorToInt((x - MapStartPosition.x) / Tilesize);
        int zz = MapStartPosition.y < 0 ?
            Mathf.FloorToInt((z + Mathf.Abs(MapStartPosition.y)) / Tilesize) :
            Mathf.FloorToInt((z - MapStartPosition.y) / Tilesize);
        if (xx < 0 || zz < 0 || xx > Map.GetLength(0) - 1 || zz > Map.GetLength(1) - 1)
        {
            return null;
        }
        else
        {
            return Map[xx, zz];
        }
    }

    // find the closest node to the target

    /// <returns>新new的node是从node池子里面取的，需要人工放回池子里面</returns>
    XNode FindClosestNode(Vector3 pos, int around)
    {
        // calculating the closest node's position in (x,z) value
        int x = MapStartPosition.x < 0 ?
            Mathf.FloorToInt((pos.x + Mathf.Abs(MapStartPosition.x)) / Tilesize) :
            Mathf.FloorToInt((pos.x - MapStartPosition.x) / Tilesize);
        int z = MapStartPosition.y < 0 ?
            Mathf.FloorToInt((pos.z + Mathf.Abs(MapStartPosition.y)) / Tilesize) :
            Mathf.FloorToInt((pos.z - MapStartPosition.y) / Tilesize);

        // avoid going out of the array bounds
        if (x < 0 || z < 0 || x > Map.GetLength(0) - 1 || z > Map.GetLength(1) - 1)
            return null; // return null if the 'calculated' position does not exist in Map

        // getting the node object we applied differently through the code
        XNode node = Map[x, z];

		// if the closest is walkable we return the node's position
		if ( node.walkable  )
        {
            // Returns a fresh pooled node copying the tile with no parent; the caller must give it
            // back to ObjPoolManager.
            XNode newNode = ObjPoolManager<XNode>.GetObj();
            newNode.Reset(x, z, node.yCoord, node.ID, node.xCoord, node.zCoord, node.walkable, null);
            return newNode;
        }
        else
        {   // if not, we search all around the closest node, looking for
            // walkable nodes

            // vertical loop
            for (int i = z - around; i <= z + around; i++)
            {
                // horizontal loop
                for (int j = x - around; j <= x + around; j++)
                {
                    // avoid out of the array bounds 
                    if (i > -1 && i < Map.GetLength(1)
                     && j > -1 && j < Map.GetLength(0))
                    {
                        // Scans the square row by row from the lowest z and lowest x, so it
                        // returns the first walkable tile found there, not the nearest one; with
                        // around 0 the square is just the unwalkable tile itself, so the result is
                        // null.
                        if (Map[j, i].walkable)
                        {
                            XNode newNode = ObjPoolManager<XNode>.GetObj();
                            newNode.Reset(j, i, Map[j, i].yCoord, Map[j, i].ID, Map[j, i].xCoord, Map[j, i].zCoord, Map[j, i].walkable, null);
                            return newNode;
                        }
                    }
                }
            }
        }
        return null; // no walkable node around, it returns null then...
    } 

	/// <summary>
	/// Grows a square ring around the end tile one step at a time until a ring holds a walkable
	/// tile, then sets endNode to a pooled copy of the ring tile closest to the end tile. It
	/// returns without setting endNode when the end lies off the grid.
	/// </summary>
	void FindEndNode(Vector3 pos)
	{
        // calculating the closest node's position in (x,z) value
        int x = MapStartPosition.x < 0 ?
			Mathf.FloorToInt((pos.x + Mathf.Abs(MapStartPosition.x)) / Tilesize) :
			Mathf.FloorToInt((pos.x - MapStartPosition.x) / Tilesize);
		int z = MapStartPosition.y < 0 ?
			Mathf.FloorToInt((pos.z + Mathf.Abs(MapStartPosition.y)) / Tilesize) :
			Mathf.FloorToInt((pos.z - MapStartPosition.y) / Tilesize);

		// avoid going out of the array bounds
		if (x < 0 || z < 0 || x > Map.GetLength(0) - 1 || z > Map.GetLength(1) - 1)
			return; // return if the 'calculated' position does not exist in Map

        // getting the node object we applied differently through the code
        XNode node = Map[x, z];

		List<XNode> walkableNodes = new List<XNode>();

		int around = 1;
		// maxSearchRounds counts rings tried; the loop stops once it reaches 10 / Tilesize, which
		// is 20 rings at the default 0.5.
		while (walkableNodes.Count < 1 && maxSearchRounds < 10f / Tilesize)
		{
			walkableNodes = EndNodeNeighbourCheck(x, z, around);
			around++;
			maxSearchRounds++;
		}

		if (walkableNodes.Count > 0)
		{
			// Picks the ring tile with the smallest weighted Manhattan distance to the original
			// end tile; on ties the first one scanned wins.
			int smallestNodeH = 99999999;
			XNode tempNode = null;
			int tempH = 0;

			foreach (XNode w in walkableNodes)
			{
				tempH = GetXNodeHeuristics(node, w);
				if (tempH < smallestNodeH)
				{
					smallestNodeH = tempH;
					tempNode = w;
				}
			}
			// endNode is a new pooled copy with no parent; the previous one was already released
			// at the start of PathFind.
			endNode = ObjPoolManager<XNode>.GetObj();
			endNode.Reset(tempNode.x, tempNode.y, tempNode.yCoord, tempNode.ID, tempNode.xCoord, tempNode.zCoord, tempNode.walkable, null);
		}
	}

	/// <returns>walkable map nodes on the ring of radius r around (x, z)</returns>
	List<XNode> EndNodeNeighbourCheck(int x, int z, int r)
	{
		// Returns the walkable tiles on the border of the (2r + 1) by (2r + 1) square centred on
		// (x, z): 8 tiles for r 1 and 16 for r 2, fewer at the grid edge. The returned nodes are
		// map tiles, not copies.
		List<XNode> walkablesNodes = new List<XNode>();
		for (int i = z - r; i < z + r + 1; i++)
		{
			for (int j = x - r; j < x + r + 1; j++)
			{
				if (i > -1 && j > -1 && i < Map.GetLength(1) && j < Map.GetLength(0))
				{
					// Skips the inner square of side 2r - 1, which the earlier, smaller rings
					// already covered.
					if ( !(j >= x - r + 1 && j <= x + r - 1 && i >= z - r + 1 && i <= z + r - 1 ) )
					{
						if (Map[j, i].walkable)
						{
							walkablesNodes.Add(Map[j, i]);
						}
					}
				}
			}
		}
		return walkablesNodes;
	}
	 
	/// <summary>
	/// Expands currentNode into its up to 8 neighbours: new tiles get a pooled node with
	/// currentNode as parent and go into the heap, tiles already open are repointed when reaching
	/// them through currentNode is cheaper, and closed tiles are ignored. Diagonal steps are
	/// allowed even past blocked corners.
	/// </summary>
	void NeighbourCheck(bool ignoreDynmicNotWalkNode = false)
    {
		XNode node;
        // get the currently processed node's (x, z) values
        int x = currentNode.x;
        int z = currentNode.y;

        // vertical loop
        for (int i = z - 1; i < z + 2; i++)
        {
            // horizontal loop
            for (int j = x - 1; j < x + 2; j++)
            {
                // avoid going out of the array bounds
                if (i > -1 && i < Map.GetLength(1) &&
                  j > -1 && j < Map.GetLength(0))
                {
                    // skip the node being processed
                    if (i != z || j != x)
                    {
						node = Map[j, i];
                        // A blocked tile still counts as open when the flag is set and its
                        // dynamicSetCount is above 0.
                        if (node.walkable || (ignoreDynmicNotWalkNode && node.dynamicSetCount > 0) )
                        {
                            // Check if the neighbour nodes
                            // are alreay on the close list
                            if (!OnClosedList(node.ID))
                            { 
                                // Check if the neighbour nodes
                                // are already on the open list
                                // If NOT, add the new node to the
                                // open list for further searching
                                if (!OnOpenList(node.ID))
                                { 
                                    // adding a new node 
                                    XNode newNode = ObjPoolManager<XNode>.GetObj();
									// The open list holds a copy whose parent is currentNode; the
									// map tile itself never gets a parent or costs.
									newNode.Reset(node.x, node.y, node.yCoord, node.ID,
                                       node.xCoord, node.zCoord, node.walkable, currentNode);
                                    // H comes from the distance to endNode, so endNode must be set
                                    // before any neighbour is expanded.
                                    newNode.H = GetHeuristics(node.x, node.y);
                                    newNode.G = GetMovementCost(x, z, j, i) + currentNode.G;
                                    newNode.F = newNode.H + newNode.G;
                                    openList.Add(newNode.ID, newNode);

                                    XNodeSearch ns = ObjPoolManager<XNodeSearch>.GetObj();
                                    ns.Reset(newNode.ID, newNode.F);
									
									BHInsertNode(ns); 
                                }
                                else // if the node already added to open, we re-check its cost
                                {
                                    // getting the node from the open list
                                    XNode nNode = GetNodeFromOpenList(node.ID);
                                    // if the current G value smaller than the stored G (open) value
                                    if (currentNode.G + GetMovementCost(x, z, j, i)
                                      < openList.Get(node.ID).G)
                                    {
                                        // we set the new opened node's parent (previously proccessed one)
                                        // different then the one previously stored
                                        // because its G (movement cost) value is smaller now...
                                        nNode.parent = currentNode;
                                        // Only G, F and parent change; since F can only drop here,
                                        // BHSortNode only needs to move the entry up the heap.
                                        nNode.G = currentNode.G + GetMovementCost(x, z, j, i); // set G value
                                        nNode.F = nNode.G + nNode.H; // set F value

                                        // IF ZE NODE IS UPDATED, WE MUST RESORT IT TO THE OPENLIST!!!
                                        BHSortNode(nNode.ID,  nNode.F);
                                    }
                                }
                            } // out of close list check
                        } // out of walkable check

                    } // out of skip

                }

            }
        }
    }

    // same logic as the standard NeighbourCheck
    void NonDiagonalNeighborCheck(bool ignoreDynmicNotWalkNode = false)
    {
       // get currently processed nodes' x and z values
       int x = currentNode.x;
       // Same expansion as NeighbourCheck, but only the 4 orthogonal neighbours pass the cost test
       // below.
       int z = currentNode.y;

        // vertical loop
        for (int i = z - 1; i < z + 2; i++)
        {
            // horizontal loop
            for (int j = x - 1; j < x + 2; j++)
            {
                // avoid going out of the array bounds
                if (i > -1 && i < Map.GetLength(1) &&
                  j > -1 && j < Map.GetLength(0))
                {
                    if (i != z || j != x)
                    {
                        // GetMovementCost returns 14 exactly for diagonal steps, so testing for
                        // less than 14 keeps only orthogonal moves.
                        if( GetMovementCost(x, z, j, i) < 14 )
                        {
                            if (Map[j, i].walkable || (ignoreDynmicNotWalkNode && Map[j, i].dynamicSetCount > 0) )
                            {
                                if (!OnClosedList(Map[j, i].ID))
                                {
                                    if (!OnOpenList(Map[j, i].ID))
                                    {
                                        var node1 = Map[j, i];
                                        XNode newNode = ObjPoolManager<XNode>.GetObj();
										newNode.Reset(node1.x, node1.y, node1.yCoord, node1.ID,
                                            node1.xCoord, node1.zCoord, node1.walkable, currentNode);
                                        newNode.H = GetHeuristics(Map[j, i].x, Map[j, i].y);
                                        newNode.G = GetMovementCost(x, z, j, i) + currentNode.G;
                                        newNode.F = newNode.H + newNode.G;
                                        openList.Add(newNode.ID, newNode);

                                        XNodeSearch ns = ObjPoolManager<XNodeSearch>.GetObj();
                                        ns.Reset(newNode.ID, newNode.F);
										BHInsertNode(ns);
                                    }
                                    else
                                    {
                                        XNode node = GetNodeFromOpenList(Map[j, i].ID);
                                        // if the current G value smaller than the stored G (open) value
                                        if (currentNode.G + GetMovementCost(x, z, j, i) < openList.Get(Map[j, i].ID).G)
                                        {
                                            node.parent = currentNode;
                                            node.G = currentNode.G + GetMovementCost(x, z, j, i);
                                            node.F = node.G + node.H;

											BHSortNode(node.ID, node.F);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

            }
        }
    }

    // change F value if a smaller G value is found
    void ChangeFValue(int id, int F)
    {
        // Sets F on every heap entry with this ID without moving it, so the heap order is not
        // restored afterwards.
        foreach(var node in sortedOpenList)
        {
            if (node.ID == id)
            {
                node.F = F;
            }
        }
    }
    // function to check if the node is already on the open list
    bool OnOpenList(int id)
    {
        // A tile counts as open while its ID maps to a non-null node; PathFind overwrites the
        // entry with null when the tile is taken from the heap.
        if (openList.Get(id) == null)
            return false;
        return true;
    }

    bool OnClosedList(int id)
    {
        if (closedList.Get(id) == null)
            return false;
        return true;
    } 

    int GetHeuristics(int x, int y)
    {
        // Manhattan distance to endNode, each tile weighted 10 + 10 * aggression; a negative
        // aggression counts as 0, giving 10 per tile.
        int aggression = HeuristicAggression < 0 ? 0 : HeuristicAggression;
        return (int)(Mathf.Abs(x - endNode.x) * (10 + 10 * aggression)) +
               (int)(Mathf.Abs(y - endNode.y) * (10 + 10 * aggression));
    }

    int GetXNodeHeuristics(XNode a, XNode b)
    {
        int aggression = HeuristicAggression < 0 ? 0 : HeuristicAggression;
        // Example: with the default aggression 8 each tile costs 90, so dx 3 and dy 4 give 7 * 90
        // = 630, far above the 10 and 14 step costs; the search therefore leans strongly toward
        // the target rather than the shortest route.
        return (int)(Mathf.Abs(a.x - b.x) * (10 + 10 * aggression)) +
               (int)(Mathf.Abs(a.y - b.y) * (10 + 10 * aggression));
    }

    int GetMovementCost(int x, int y, int j, int i)
    {
        // Orthogonal steps cost 10 and diagonal steps 14, about 10 times the square root of 2.
        if (x == j || y == i)
            return 10;
        else
            return 14;
    }

    XNode GetNodeFromOpenList(int id)
    {
        if (openList.Get(id) == null)
            return null;
        else
            return openList.Get(id);
    }

    /// <summary>
    /// Adds the entry at the end of the heap array and swaps it up past every parent with a larger
    /// F. Each swap also updates both nodes' sortedIndex, which must always match their slot for
    /// BHSortNode to find them.
    /// </summary>
    void BHInsertNode(XNodeSearch ns)
    {
        if (sortedOpenList.Count == 0)
        {
            sortedOpenList.Add(ns);
            openList.Get(ns.ID).sortedIndex = 0;
        }
        else
        {
            sortedOpenList.Add(ns);
            bool stop = true;
            int goingIndex = sortedOpenList.Count - 1;
            openList.Get(ns.ID).sortedIndex = goingIndex;
            while (stop )
            {
                // Parent of slot i is (i - 1) / 2 in integer division; example: slots 5 and 6
                // share parent 2.
                int nextIndex = Mathf.FloorToInt((goingIndex - 1) / 2);

                if (goingIndex == 0)
                {
                    stop = false;
                    openList.Get(sortedOpenList[goingIndex].ID).sortedIndex = 0;
                }
                else if (sortedOpenList[goingIndex].F < sortedOpenList[nextIndex].F)
                {
                    XNodeSearch tempNode = sortedOpenList[nextIndex];
                    sortedOpenList[nextIndex] = sortedOpenList[goingIndex];
                    sortedOpenList[goingIndex] = tempNode;

                    openList.Get(sortedOpenList[goingIndex].ID).sortedIndex = goingIndex;
                    openList.Get(sortedOpenList[nextIndex].ID).sortedIndex = nextIndex;

                    goingIndex = nextIndex;
                }
                else
                {
                    stop = false;
                }
            }
        }
    } 
	/// <summary>
	/// Writes the lowered F into the node's heap entry at its sortedIndex and sifts it up the same
	/// way BHInsertNode does; a raised F would not be moved down.
	/// </summary>
	void BHSortNode(int id, int F)
	{
		bool stop = true;
		int goingIndex = openList.Get(id).sortedIndex;
		sortedOpenList[goingIndex].F = F;
		while (stop)
		{
			int nextIndex = Mathf.FloorToInt((goingIndex - 1) / 2);

			if (goingIndex == 0)
			{
				stop = false;
				openList.Get(sortedOpenList[goingIndex].ID).sortedIndex = 0;
			}
			else if (sortedOpenList[goingIndex].F < sortedOpenList[nextIndex].F)
			{
				XNodeSearch tempNode = sortedOpenList[nextIndex];
				sortedOpenList[nextIndex] = sortedOpenList[goingIndex];
				sortedOpenList[goingIndex] = tempNode;

				openList.Get(sortedOpenList[goingIndex].ID).sortedIndex = goingIndex;
				openList.Get(sortedOpenList[nextIndex].ID).sortedIndex = nextIndex;

				goingIndex = nextIndex;
			}
			else
			{
				stop = false;
			}
		}
	}
    /// <summary>
    /// Removes and returns the lowest-F ID and returns its heap entry to the pool; returns -1 on an
    /// empty heap, though PathFind checks for that before calling.
    /// </summary>
    int BHGetLowest()
    {
        if (sortedOpenList.Count == 1)
        {
            var result = sortedOpenList[0];
            int id = result.ID;
            sortedOpenList.RemoveAt(0);
            ObjPoolManager<XNodeSearch>.ReleaseObj(result);
            return id;
        }
        else if (sortedOpenList.Count > 1)
        {
            var result = sortedOpenList[0];
            int id = result.ID;
            // The last entry moves into the root slot and then sinks until no child has a smaller
            // F.
            sortedOpenList[0] = sortedOpenList[sortedOpenList.Count - 1];
            sortedOpenList.RemoveAt(sortedOpenList.Count - 1);

            ObjPoolManager<XNodeSearch>.ReleaseObj(result);
            openList.Get(sortedOpenList[0].ID).sortedIndex = 0;

            int currentIndex = 0;
            bool stop = true;
            while (stop)
            {
                int indexA = currentIndex * 2 + 1;
                int indexB = currentIndex * 2 + 2;
                int indexSwap = -1;

                if (indexA >= sortedOpenList.Count)
                {
                    break;
                }

                // Children of slot i sit at 2i + 1 and 2i + 2; the smaller of the two is chosen,
                // and the left one when they are equal. Example: root F 50 with children 30 and 40
                // swaps with the 30.
                indexSwap = indexA;

                if (indexB < sortedOpenList.Count)
                {
                    if (sortedOpenList[indexB].F < sortedOpenList[indexA].F)
                    {
                        indexSwap = indexB;
                    }
                }

                if (sortedOpenList[currentIndex].F > sortedOpenList[indexSwap].F)
                {

                    result = sortedOpenList[currentIndex];
                    sortedOpenList[currentIndex] = sortedOpenList[indexSwap];
                    sortedOpenList[indexSwap] = result;

                    openList.Get(sortedOpenList[currentIndex].ID).sortedIndex = currentIndex;
                    openList.Get(sortedOpenList[indexSwap].ID).sortedIndex = indexSwap;

                    currentIndex = indexSwap;
                }
                else
                {
                    break;
                }
            }
            return id;
        }
        else
        {
            return -1;
        }
     }

    /// <summary>
    /// Draws the grid in the Scene view when DrawMapInEditor is on and a map exists: walkable tiles
    /// as solid green cubes and blocked tiles as red wire cubes.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 cubeL = new Vector3(Tilesize, 0.5f, Tilesize);
        Color colW = new Color(0, 0.8f, 0, 0.5f); // 绿色
        Color colN = new Color(.8f, 0, 0, 0.5f); // 红色

        Color colS = new Color(0f, 0f, 0f, 1f); // 黑色
        Color colOPS = new Color(0.8f, 0.8f, 0.8f, 0.5f); // 灰色

        if (DrawMapInEditor && Map != null)
        {
            int row = Map.GetLength(1);
            int col = Map.GetLength(0);
            XNode node;
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < col; j++)
                {
                    node = Map[j, i];
			
                    Gizmos.color = node.walkable ? colW : colN;
                    if (node.walkable)
                    {
                        Gizmos.DrawCube(node.position, cubeL);
                    }
                    else
                    {
                        Gizmos.DrawWireCube(node.position, cubeL);
                    }


                    // Zone flags on walkable tiles appear as nested wire cubes of half, a third
                    // and a quarter tile size, so all three can show on one tile at once.
                    if (node.walkable && node.isSecurity)
                    {
                        Gizmos.color = colS;
                        Gizmos.DrawWireCube(Map[j, i].position, cubeL / 2);
                    }

                    if (node.walkable && node.isPK)
                    {
                        Gizmos.color = colN;
                        Gizmos.DrawWireCube(Map[j, i].position, cubeL / 3);
                    }

                    if (node.walkable && node.isOnlyPlayerSecurity)
                    {
                        Gizmos.color = colOPS;
                        Gizmos.DrawWireCube(Map[j, i].position, cubeL / 4);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outlines each tile as a flat square at its own height, green for walkable and red for
    /// blocked; nothing in this class calls it.
    /// </summary>
    void DrawMapLines()
    {
        if (DrawMapInEditor && Map != null)
        {
            for (int i = 0; i < Map.GetLength(1); i++)
            {
                for (int j = 0; j < Map.GetLength(0); j++)
                {
                    XNode tile = Map[j, i];

                    Vector3 tilePos = new Vector3(tile.xCoord, tile.yCoord, tile.zCoord);
                    
                    if (tile.walkable)
                    {
                        Gizmos.color = Color.green;
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                    }

                    // The four corners lie half a tile out from the centre on both axes.
                    Vector3 p1 = new Vector3(tilePos.x - Tilesize / 2, tilePos.y, tilePos.z + Tilesize / 2);
                    Vector3 p2 = new Vector3(tilePos.x + Tilesize / 2, tilePos.y, tilePos.z + Tilesize / 2);

                    Vector3 p3 = new Vector3(tilePos.x - Tilesize / 2, tilePos.y, tilePos.z - Tilesize / 2);
                    Vector3 p4 = new Vector3(tilePos.x + Tilesize / 2, tilePos.y, tilePos.z - Tilesize / 2);

                    Gizmos.DrawLine(p1, p2);
                    Gizmos.DrawLine(p2, p4);
                    Gizmos.DrawLine(p4, p3);
                    Gizmos.DrawLine(p3, p1);
                    
                }
            }
        }
    }

    /// <summary>
    /// Blocks the tiles under the given points and passes their grid coordinates to listMethod, so
    /// the caller can later hand them to DynamicRedoMapEdit.
    /// </summary>
    public void DynamicMapEdit(List<Vector3> checkList, Action<List<Vector2>> listMethod)
    {
        // 将覆盖到的可行走node 设置成不可行走状态；
        listMethod(DynamicFindClosestNodes(checkList));
    }

    /// <summary>
    /// Makes every listed tile walkable again, whatever its earlier state; passing back the list
    /// from DynamicMapEdit reopens only the tiles that edit actually closed. dynamicSetCount is not
    /// changed.
    /// </summary>
    public void DynamicRedoMapEdit(List<Vector2> ids)
    {
        int size = ids.Count;
        for (int i = 0; i < size; i++)
        {
            Vector2 v = ids[i];
            Map[(int)v.x, (int)v.y].walkable = true;
        }
    }

    List<Vector2> DynamicFindClosestNodes(List<Vector3> vList)
    {
        List<Vector2> ids = new List<Vector2>();

        foreach (Vector3 v in vList)
        {
            int x = MapStartPosition.x < 0 ?
            Mathf.FloorToInt((v.x + Mathf.Abs(MapStartPosition.x)) / Tilesize) :
            Mathf.FloorToInt((v.x - MapStartPosition.x) / Tilesize);
            int z = MapStartPosition.y < 0 ?
                Mathf.FloorToInt((v.z + Mathf.Abs(MapStartPosition.y)) / Tilesize) :
                Mathf.FloorToInt((v.z - MapStartPosition.y) / Tilesize);

            // Points off the grid and tiles that are already blocked are skipped, so a point
            // repeated on the same tile is recorded only once, and tiles that were blocked before
            // the edit are never reopened by the redo.
            if (x >= 0 && x < Map.GetLength(0) && z >= 0 && z < Map.GetLength(1) && Map[x, z].walkable)
            {
                Map[x, z].walkable = false;
                ids.Add(new Vector2(x, z));
            }
        }
        return ids;
    }
} 
