/*
 * A rectangular template of cells indexed Body[x, y]. Cell values are 0 for empty, -1 for a joint,
 * and any other digit as given. Body is Width by Height. The import methods copy a grid mirrored
 * or rotated and then recompute the joint lists, while Parse fills Body from text and leaves the
 * lists as they were.
 */
using System.Collections.Generic;

namespace AlvoRo
{
    public class Preset
    {
        public const int EmptyCell = 0;
        public const int JointCell = -1;
        public const int CorridorCell = 1;
        /// <summary>
        /// Count follows the real kinds, so it equals the number of kinds listed before it.
        /// </summary>
        public enum Type : byte
        {
            SmallRoom,
            Corridor, 
            Hall,
            Count
        }

        public readonly int Id;
        public readonly int Width;
        public readonly int Height;
        public readonly int[,] Body;
        public readonly int Volume;
        public readonly Preset.Type PresetType;
        public readonly List<Pair<int, int>> HorizontalJoints;   // кол-во элементов по вертикали
        public readonly List<Pair<int, int>> VerticalJoints;     // кол-во элементов по горизонтали

        public Preset(int id, int width, int height, Preset.Type type, int volume)
        {
            Id = id;
            Width = width;
            Height = height;
            PresetType = type;
            Volume = volume;
            Body = new int[Width, Height];
            HorizontalJoints = new List<Pair<int, int>>();
            VerticalJoints = new List<Pair<int, int>>();
        }

        /// <summary>
        /// A joint cell whose right neighbour is also a joint is recorded as a horizontal joint.
        /// Failing that, one whose next cell in y is a joint is recorded as a vertical joint. For
        /// joint cells at (2, 0) and (3, 0), only (2, 0) is recorded. A run of three joint cells
        /// records two entries.
        /// </summary>
        public void CalculateJoints()
        {
            HorizontalJoints.Clear();
            VerticalJoints.Clear();

            for(int i = 0; i < Width; i++)
            {
                for(int j = 0; j < Height; j++)
                {
                    if(Body[i, j] == JointCell)
                    {
                        if(i + 1 < Width && Body[i + 1, j] == JointCell) // это горизонтальный стык, проверяем за границей массива
                            HorizontalJoints.Add(new Pair<int, int>(i, j));
                        else if(j + 1 < Height && Body[i, j + 1] == JointCell) // это вертикальный -//- // 
                            VerticalJoints.Add(new Pair<int, int>(i, j));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors along y: row y of the import lands in row Height - 1 - y, so with Height 3, rows
        /// 0, 1 and 2 become 2, 1 and 0. The import must be at least Width by Height.
        /// </summary>
        public void ImportAndReverse(int[,] import)
        {
            // height - 1 т к нумерация матриц начинается с за высоты - 1 (т е минус крайний индекс)
            for(int x = 0; x < Width; x++)
            {
                for(int y = Height - 1; y >= 0; y--)
                {
                    Body[x, Height - y - 1] = import[x, y];
                }
            }
            CalculateJoints();
        }

        public void ImportAndRotateRight(int[,] import, int importWidth, int importHeight)
        {
            for(int x = 0; x < importWidth; x++)
            {
                for(int y = 0; y < importHeight; y++)
                {
                    // The turn opposite to ImportAndRotateLeft: Body must be sized as importHeight
                    // by importWidth.
                    Body[y, importWidth - x - 1] = import[x, y];
                }
            }
            CalculateJoints();
        }

        /// <summary>
        /// Body must be importHeight wide and importWidth tall. With a 3×2 import, cell (0, 0)
        /// lands at Body[1, 0] and cell (2, 1) at Body[0, 2].
        /// </summary>
        public void ImportAndRotateLeft(int[,] import, int importWidth, int importHeight)
        {
            for(int x = 0; x < importWidth; x++)
            {
                for(int y = 0; y < importHeight; y++)
                {
                    // width - 1 для перехода от длины к крайнему индексу
                    Body[Width - y - 1, x] = import[x, y];
                }
            }
            CalculateJoints();
        }

        /// <summary>
        /// Reads one character per cell, row by row in y and column by column in x, and needs at
        /// least Width × Height characters. A '.' is empty and a '+' is a joint, while any other
        /// character must be a single digit, or Convert.ToInt32 throws. With Width 3, "1+." gives
        /// 1, -1 and 0. CalculateJoints must run afterwards for the joint lists to match.
        /// </summary>
        public void Parse(string body)
        {
            int index = 0;
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    if(body[index] == '.')
                    {
                        Body[x, y] = Preset.EmptyCell;
                        index++;
                    }
                    else if(body[index] == '+')
                    {
                        Body[x, y] = Preset.JointCell;
                        index++;
                    }
                    else 
                        Body[x, y] = System.Convert.ToInt32(body[index++].ToString());
                }
            }
        }
    }
}
