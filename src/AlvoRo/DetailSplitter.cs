/*
 * Turns the former's grid of cell codes into map objects, links neighbours through junction
 * objects, and tracks which objects have been opened. Split runs three passes in order.
 * RegisterObjects scans for blocks of each code and creates Explorable objects, adding inner rooms
 * for wide corridors. PrepareTempCanvasToChildCheck rewrites the private Canvas so that each cell
 * holds the id of its object. CheckObjectContacts then fills ObjectsForOpenning from the junctions
 * and raises OnRoomCreated with a link count. Open, OpenAll and OpenNearby mark objects explored
 * through DetailStateKeeper, and only wide corridors pass opening on to their neighbours. Init
 * must supply the former before Split, and PrepareForNextUse resets ids, objects, canvas and
 * explored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoRo
{
    /// <summary>
    /// One map object anchored at Position. It covers Size.X columns to the right of the anchor and
    /// Size.Y rows downward in y.
    /// </summary>
    public class Explorable
    {
        /// <summary>
        /// Top-level objects carry NoParent. An inner room carries the id of the wide corridor it
        /// belongs to.
        /// </summary>
        public const int NoParent = -1;

        public readonly int Id;
        public readonly int ParentId;
        public readonly ExplorableType Type;
        public readonly Pair<int, int> Position;
        public readonly Pair<int, int> Size;
        /// <summary>
        /// Holds a wide corridor's inner rooms, added when the corridor is created, and the objects
        /// reached through adjacent junctions, added in CheckObjectContacts.
        /// </summary>
        public readonly List<Explorable> ObjectsForOpenning;

        public Explorable(int id, int parentId, ExplorableType type, Pair<int, int> position, Pair<int, int> size)
        {
            Id = id;
            ParentId = parentId;
            Type = type;
            Position = position;
            Size = size;
            ObjectsForOpenning = new List<Explorable>();
        }

        /// <summary>
        /// Only the six wide corridor types spread opening to the objects in their
        /// ObjectsForOpenning list.
        /// </summary>
        public bool IsWideCorridor()
        {
            return Type == ExplorableType.WideLargeCorridorHoriz ||
                    Type == ExplorableType.WideLargeCorridorVert || 
                    Type == ExplorableType.WideLittleCorridorHoriz ||
                    Type == ExplorableType.WideLittleCorridorVert ||
                    Type == ExplorableType.WideSmallCorridorHoriz ||
                    Type == ExplorableType.WideSmallCorridorVert;
        }
    }

    public class DetailSplitter
    {
        public event Action<int, ExplorableType, Pair<int, int>, Pair<int, int>> OnMapObjectCreated = (a, b, c, d) => { };
        public event Action<int, ExplorableType, int> OnRoomCreated = (a, b, c) => { };
        public event Action OnAllMapObjectsCreated = () => { };      
        public event Action OnAllRoomsCreated = () => { };      

        /// <summary>
        /// Public so that listeners can subscribe to its OnMapObjectExplored event.
        /// </summary>
        public readonly DetailStateKeeper stateKeeper;
        private ShellFormer Former;
        
        /// <summary>
        /// During RegisterObjects a nonzero cell holds the code of the block that has claimed it.
        /// After PrepareTempCanvasToChildCheck it holds the id of the object covering the cell, or
        /// 0 for none.
        /// </summary>
        private int[,] Canvas;
        /// <summary>
        /// Ids start at 100. A cell value of 0 therefore never names an object, and ids never
        /// coincide with cell codes 1 to 9.
        /// </summary>
        private int IdCounter;

        private List<Explorable> Objects;

        public DetailSplitter()
        {
            stateKeeper = new DetailStateKeeper();
            IdCounter = 100;
            Canvas = new int[ShellFormer.CanvasWidth, ShellFormer.CanvasHeight];
            Objects = new List<Explorable>();
        }

        public void Init(ShellFormer former)
        {
            Former = former;
        }

        public void PrepareForNextUse()
        {
            stateKeeper.PrepareForNextUse();
            IdCounter = 100;
            Objects.Clear();
            // A fresh array is zero-filled, so the previous map's claims and ids are gone.
            Canvas = new int[ShellFormer.CanvasWidth, ShellFormer.CanvasHeight];
        }

        /// <summary>
        /// The passes depend on each other in this order: the id canvas needs the full object list,
        /// and contact checking reads the id canvas.
        /// </summary>
        public void Split()
        {
            RegisterObjects();
            PrepareTempCanvasToChildCheck();
            CheckObjectContacts();
        }

        /// <summary>
        /// Marks the object explored before spreading, so returning early on explored ids also
        /// stops repeated spreading.
        /// </summary>
        public void Open(int id)
        {
            if(stateKeeper.IsRoomExplored(id))
                return;

            Explorable obj = GetObject(id);
            stateKeeper.ExploreRoom(id);

            if(obj.IsWideCorridor())
                OpenNearby(obj.Id);
        }

        public void OpenAll()
        {
            foreach(Explorable obj in Objects)
            {
                if(stateKeeper.IsRoomExplored(obj.Id))
                    continue;

                stateKeeper.ExploreRoom(obj.Id);

                if(obj.IsWideCorridor())
                    OpenNearby(obj.Id);
            }
        }

        /// <summary>
        /// The recursion ends because each object is marked explored before OpenNearby descends
        /// into it, and explored objects are skipped.
        /// </summary>
        public void OpenNearby(int id)
        {
            Explorable current = GetObject(id);
            foreach(Explorable obj in current.ObjectsForOpenning)
            {
                if(stateKeeper.IsRoomExplored(obj.Id))
                    continue;

                stateKeeper.ExploreRoom(obj.Id);

                if(obj.IsWideCorridor())
                    OpenNearby(obj.Id);
            }
        }

        /// <summary>
        /// Measures between the anchor cells, not between the centres. For example, anchors (10,
        /// 20) and (13, 24) are 5 apart.
        /// </summary>
        public float GetDistanceBetweenRooms(int firstRoomId, int secondRoomId)
        {
            Explorable firstRoom = GetObject(firstRoomId);
            Explorable secondRoom = GetObject(secondRoomId);
            
            return Vector2.Distance(new Vector2(firstRoom.Position.X, firstRoom.Position.Y),
                                    new Vector2(secondRoom.Position.X, secondRoom.Position.Y));
        }

        private void RegisterObjects()
        {
            // The scan runs x outward and y upward, and each rectangle is tested from its anchor
            // downward in y. A 4×4 block of code 3 covering x 10 to 13 and y 20 to 23 therefore
            // fails at (10, 20), (10, 21) and (10, 22), and is registered at (10, 23) as long as
            // the cells below row 20 are not code 3.
            for(int x = 2; x < 98; x++)
            {
                for(int y = 2; y < 98; y++)
                {
                    if(Former.Canvas[x, y] == 3 && IsRectFilled(3, x, y, 4, 4))
                    {
                        // Claiming the cells in Canvas makes IsRectFilled fail for every later
                        // anchor inside the block, so each block is registered once.
                        FillRect(3, x, y, 4, 4);
                        Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.Hall, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(4, 4)));
                    }

                    if(Former.Canvas[x, y] == 8 && IsRectFilled(8, x, y, 4, 4))
                    {
                        FillRect(8, x, y, 4, 4);
                        Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.CenterHall, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(4, 4)));
                    }

                    if(Former.Canvas[x, y] == 9 && IsRectFilled(9, x, y, 3, 3))
                    {
                        FillRect(9, x, y, 3, 3);
                        Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.SemiHall, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(3, 3)));
                    }

                    if(Former.Canvas[x, y] == 7 && IsRectFilled(7, x, y, 4, 4))
                    {
                        FillRect(7, x, y, 4, 4);
                        Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.RombHall, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(4, 4)));
                    }

                    if(Former.Canvas[x, y] == 2 && IsRectFilled(2, x, y, 2, 2))
                    {
                        FillRect(2, x, y, 2, 2);
                        Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.Room, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(2, 2)));
                    }
                    
                    // Code 5 makes a little wide corridor, code 4 a small one and code 6 a large
                    // one, with 1, 2 and 3 inner rooms. The horizontal shape is tried before the
                    // vertical one.
                    if(Former.Canvas[x, y] == 5)
                    {
                        if(IsRectFilled(5, x, y, 2, 4) || IsRectFilled(5, x, y, 4, 2))
                        {
                            if(IsRectFilled(5, x, y, 4, 2))
                            {
                                FillRect(5, x, y, 4, 2);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideLittleCorridorHoriz, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(4, 2)));
                                // IdCounter - 1 is the id just given to the corridor, because its
                                // inner rooms are created right after it with higher ids.
                                CreateWideHorizCorridorParts(IdCounter - 1, x, y, 1);
                            }
                            else if(IsRectFilled(5, x, y, 2, 4))
                            {
                                FillRect(5, x, y, 2, 4);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideLittleCorridorVert, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(2, 4)));
                                CreateWideVertCorridorParts(IdCounter - 1, x, y, 1);
                            }
                        }
                    }

                    if(Former.Canvas[x, y] == 4)
                    {
                        if(IsRectFilled(4, x, y, 2, 6) || IsRectFilled(4, x, y, 6, 2))
                        {
                            if(IsRectFilled(4, x, y, 6, 2))
                            {
                                FillRect(4, x, y, 6, 2);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideSmallCorridorHoriz, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(6, 2)));
                                CreateWideHorizCorridorParts(IdCounter - 1, x, y, 2);
                            }
                            else if(IsRectFilled(4, x, y, 2, 6))
                            {
                                FillRect(4, x, y, 2, 6);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideSmallCorridorVert, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(2, 6)));
                                CreateWideVertCorridorParts(IdCounter - 1, x, y, 2);
                            }
                        }
                    }

                    if(Former.Canvas[x, y] == 6)
                    {
                        if(IsRectFilled(6, x, y, 2, 8) || IsRectFilled(6, x, y, 8, 2))
                        {
                            if(IsRectFilled(6, x, y, 8, 2))
                            {
                                FillRect(6, x, y, 8, 2);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideLargeCorridorHoriz, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(8, 2)));
                                CreateWideHorizCorridorParts(IdCounter - 1, x, y, 3);
                            }
                            else if(IsRectFilled(6, x, y, 2, 8))
                            {
                                FillRect(6, x, y, 2, 8);
                                Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.WideLargeCorridorVert, 
                                                    new Pair<int, int>(x, y), new Pair<int, int>(2, 8)));
                                CreateWideVertCorridorParts(IdCounter - 1, x, y, 3);
                            }
                        }
                    }
                    
                    // Junction cells are never claimed with FillRect, so they stay free in Canvas.
                    // A 1×2 block becomes JunctionHoriz, and otherwise a 2×1 block becomes
                    // JunctionVert.
                    if(Former.Canvas[x, y] == 1)
                    {
                        if(IsRectFilled(1, x, y, 1, 2))
                        {
                            Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.JunctionHoriz,
                                                        new Pair<int, int>(x, y), new Pair<int, int>(1, 2)));
                        }

                        else if(IsRectFilled(1, x, y, 2, 1))
                        {
                            Objects.Add(new Explorable(IdCounter++, Explorable.NoParent, ExplorableType.JunctionVert,
                                                        new Pair<int, int>(x, y), new Pair<int, int>(2, 1)));
                        }
                    }
                }
            }
            
            // Raised only after the scan, so the events also report the inner rooms, in the same
            // order as Objects.
            foreach(Explorable obj in Objects)
                OnMapObjectCreated(obj.Id, obj.Type, new Pair<int, int>(obj.Position.X, obj.Position.Y),
                                    new Pair<int, int>(obj.Size.X, obj.Size.Y));

            OnAllMapObjectsCreated();
        }

        /// <summary>
        /// The interior 2 to 97 is cleared, and then each object's rectangle is stamped with its
        /// id. Inner rooms come after their corridor in Objects, so they overwrite the corridor's
        /// cells. A large horizontal corridor at x keeps only columns x + 2 and x + 5 under its own
        /// id.
        /// </summary>
        private void PrepareTempCanvasToChildCheck()
        {
            for(int x = 2; x < 98; x++)
            {
                for(int y = 2; y < 98; y++)
                {
                    Canvas[x, y] = 0;
                }
            }

            foreach(Explorable obj in Objects)
                for(int x = obj.Position.X; x < obj.Position.X + obj.Size.X; x++)
                    for(int y = obj.Position.Y; y > obj.Position.Y - obj.Size.Y; y--)
                    {
                        Canvas[x , y] = obj.Id;
                    }
        }

        /// <summary>
        /// Only junctions create links. Any other object gains entries only as a junction's
        /// neighbour, or, for a wide corridor, from its own inner rooms.
        /// </summary>
        private void CheckObjectContacts()
        {
            #region Contact checking
            foreach (Explorable current in Objects)
            {
                #region Contact checking
                if(current.Type == ExplorableType.JunctionHoriz || current.Type == ExplorableType.JunctionVert) // для стыков нужно отслеживать смежные объекты
                {
                    bool isHorizontalJunction = current.Type == ExplorableType.JunctionVert ? false : true;

                    Explorable adj1, adj2;
                    // After the canvas pass the junction's anchor cell holds the junction's own
                    // id, so curObj is the junction itself.
                    Explorable curObj = GetObject(Canvas[current.Position.X, current.Position.Y]);

                    // The neighbours are probed from the anchor cell. For a vertical junction (2
                    // wide, 1 tall) they sit at y + 1 and y - 1, and for a horizontal junction (1
                    // wide, 2 tall) at x + 1 and x - 1. A cell holding 0 resolves to null.
                    if(!isHorizontalJunction)
                    {
                        adj1 = GetObject(Canvas[current.Position.X, current.Position.Y + 1]);
                        adj2 = GetObject(Canvas[current.Position.X, current.Position.Y - 1]);
                    }
                    else
                    {
                        adj1 = GetObject(Canvas[current.Position.X + 1, current.Position.Y]);
                        adj2 = GetObject(Canvas[current.Position.X - 1, current.Position.Y]);
                    }

                    // пропускаем только когда среди смежных объектов находится null
                    if(adj1 != null && adj2 != null)
                    {
                        // These entries feed OpenNearby when a neighbour is a wide corridor. They
                        // also count toward the link count reported by OnRoomCreated.
                        adj1.ObjectsForOpenning.Add(curObj);
                        adj2.ObjectsForOpenning.Add(curObj);

                        
                        if(adj1.Type == ExplorableType.InnerRoom && adj2.Type == ExplorableType.InnerRoom)
                        {
                            // так как комнат в маленьком и средних коридорах две, первую комнату
                            // в ситуации когда смежны обе части широкого коридора нужно добавить
                            // в отображаемые объекты друг для друга, так как эти комнаты не связаны
                            // напрямую через соединитель
                            Explorable first = GetObject(adj1.ParentId);
                            Explorable second = GetObject(adj2.ParentId);
                            
                            // Each inner room lists the whole corridor on the other side rather
                            // than that corridor's inner room.
                            adj1.ObjectsForOpenning.Add(second);
                            adj2.ObjectsForOpenning.Add(first);
                        }
                        else if(adj1.Type == ExplorableType.InnerRoom)
                        {                    
                            // если перед нами inner то нужно добавить в его список
                            // not inner, и not inner в список inner, чтобы проверить
                            // держат ли они связь друг с другом
                            Explorable parent = GetObject(adj1.ParentId);

                            // The plain neighbour gains the wide corridor that owns the inner
                            // room, and the inner room gains the plain neighbour.
                            adj2.ObjectsForOpenning.Add(parent);
                            adj1.ObjectsForOpenning.Add(adj2);
                        }
                        else if(adj2.Type == ExplorableType.InnerRoom)
                        {
                            Explorable parent = GetObject(adj2.ParentId);

                            adj1.ObjectsForOpenning.Add(parent);
                            adj2.ObjectsForOpenning.Add(adj1);
                        }
                        else
                        {    
                            // если между объектами может быть проход в любом случае
                            // добавляем в списки друг друга объекты
                            adj1.ObjectsForOpenning.Add(adj2);
                            adj2.ObjectsForOpenning.Add(adj1);
                        }                        
                    }
                }

                #endregion
            }
            #endregion

            // Integer division: for example, 5 entries report 2 links. A wide corridor's own inner
            // rooms, listed from its creation, are no links.
            foreach(Explorable obj in Objects)
                OnRoomCreated(obj.Id, obj.Type, obj.ObjectsForOpenning.Count(o => o.ParentId != obj.Id) / 2);

            // Raised after OnRoomCreated has been raised once for each object.
            OnAllRoomsCreated();
        }

        /// <summary>
        /// Linear search; returns null for 0 or any unknown id.
        /// </summary>
        private Explorable GetObject(int id)
        {
            return Objects.SingleOrDefault(obj => obj.Id == id);
        }

        /// <summary>
        /// Adds 2×2 inner rooms to a horizontal wide corridor anchored at (stX, stY). One part sits
        /// at stX + 2 and covers the right half of a 4-wide corridor. Two parts sit at offsets 0
        /// and 4 in a 6-wide corridor, and three parts at 0, 3 and 6 in an 8-wide one.
        /// </summary>
        private void CreateWideHorizCorridorParts(int parentId, int stX, int stY, int partsNum)
        {
            #region Create inner rooms
            // количество комнат в коридоре равно количеству маленьких комнат,
            // помещающихся в него
            // первым делом определяем размеры комнат и позиции,
            // затем добавляем в коллекцию объектов
            // предварительно добавляя их в ObjectsForOpenning родителя
            int offset = GetOffsetByPartsSum(partsNum);
            Explorable parent = GetObject(parentId);
            
            if(partsNum == 1)
            {
                Explorable child = new Explorable(IdCounter++, 
                                            parentId,
                                            ExplorableType.InnerRoom, 
                                            new Pair<int, int>(stX + 2, stY), 
                                            new Pair<int, int>(2, 2));

                parent.ObjectsForOpenning.Add(child);
                Objects.Add(child);
                return;
            }

            // With 2 parts the loop runs x = stX and stX + 4 and stops at stX + 8. With 3 parts it
            // runs stX, + 3 and + 6 and stops below stX + 9.
            for(int x = stX; x < stX + offset * partsNum;)
            {
                Explorable child = new Explorable(IdCounter++, 
                                            parentId, 
                                            ExplorableType.InnerRoom,
                                            new Pair<int, int>(x, stY), 
                                            new Pair<int, int>(2, 2));

                parent.ObjectsForOpenning.Add(child);
                Objects.Add(child);
                x += offset;
            }

            #endregion
        }

        /// <summary>
        /// The vertical counterpart steps downward in y. A single part sits at the anchor and
        /// covers the first two rows of a 4-tall corridor.
        /// </summary>
        private void CreateWideVertCorridorParts(int parentId, int stX, int stY, int partsNum)
        {
            #region Create inner rooms
            // количество комнат в коридоре равно количеству маленьких комнат,
            // помещающихся в него
            // первым делом определяем размеры комнат и позиции,
            // затем добавляем в коллекцию объектов
            int offset = GetOffsetByPartsSum(partsNum);
            Explorable parent = GetObject(parentId);

            if(partsNum == 1)
            {
                Explorable child = new Explorable(IdCounter++, 
                                            parentId,
                                            ExplorableType.InnerRoom, 
                                            new Pair<int, int>(stX, stY), 
                                            new Pair<int, int>(2, 2));

                parent.ObjectsForOpenning.Add(child);
                Objects.Add(child);
                return;
            }

            for(int y = stY; y > stY - offset * partsNum;)
            {
                Explorable child = new Explorable(IdCounter++, 
                                            parentId, 
                                            ExplorableType.InnerRoom,
                                            new Pair<int, int>(stX, y), 
                                            new Pair<int, int>(2, 2));
                parent.ObjectsForOpenning.Add(child);
                Objects.Add(child);
                y -= offset;
            }
            #endregion
        }

        /// <summary>
        /// A cell counts only if the former's grid holds the wanted code there and Canvas has not
        /// yet claimed it. The check exits on the first mismatch.
        /// </summary>
        private bool IsRectFilled(int filledWith, int stX, int stY, int width, int height)
        {
            for(int x = stX; x < stX + width; x++)
            {
                for(int y = stY; y > stY - height; y--)
                {
                    if(Former.Canvas[x, y] != filledWith || Canvas[x , y] != 0)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the block's code, not an object id. Ids are written later by
        /// PrepareTempCanvasToChildCheck.
        /// </summary>
        private void FillRect(int fillWith, int stX, int stY, int width, int height)
        {
            for(int x = stX; x < stX + width; x++)
            {
                for(int y = stY; y > stY - height; y--)
                {
                    Canvas[x , y] = fillWith;
                }
            }
        }

        /// <summary>
        /// Gives the step between inner room anchors: 4 for two parts, 3 for three parts, and 1 for
        /// any other count.
        /// </summary>
        private int GetOffsetByPartsSum(int partsNum)
        {
            switch (partsNum)
            {
                case 2: return 4;
                case 3: return 3;
            }

            return 1;
        }
    }
}
