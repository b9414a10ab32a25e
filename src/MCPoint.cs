/*
 * Holds named multi-axis points as parallel lists, plus a simple ordered group of them. MPoint
 * keeps AxesNames, Positions and VelRatios side by side, so index i in each list describes the
 * same axis, and its indexers read Positions by index or by axis name. MPoints wraps a private
 * List, and its lookups walk it with foreach through its own GetEnumerator.
 */
using System.Collections.Generic;

namespace Emotion
{
    // 单点
    public class MPoint
    {
        public List<string> AxesNames;
        public string Name;
        public List<double> Positions;
        public List<double> VelRatios;

        [System.Xml.Serialization.XmlIgnore]
        public double this[int index]
        {
            get { return Positions[index]; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double this[string name]
        {
            get
            {
                // The position of the name in AxesNames is used as the index into Positions; a
                // name not in the list yields -1 instead of an exception.
                int index = AxesNames.FindIndex(x => x == name);
                if (index >= 0)
                    return Positions[index];
                else
                    return -1;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get { return Positions.Count; }
        }
    }


    // 点组
    public class MPoints
    {
        List<MPoint> listPoints = new List<MPoint>();

        public MPoints()
        {
        }

        public MPoint this[int index]
        {
            get
            {
                // Walks the list in order and returns null for an index outside the list, rather
                // than throwing like the List indexer.
                int i = 0;
                foreach (var point in this)
                {
                    if (i == index)
                    {
                        return point;
                    }
                    i++;
                }
                return null;
            }
        }

        public MPoint this[string name]
        {
            get
            {
                foreach (var point in this)
                {
                    if (point.Name == name)
                    {
                        return point;
                    }
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                return listPoints.Count;
            }
        }

        public void Add(MPoint point)
        {
            listPoints.Add(point);
        }

        /// <summary>
        /// Appends the given points after the current ones. Later changes to that list do not
        /// show up here.
        /// </summary>
        public void AddRange(List<MPoint> points)
        {
            listPoints.AddRange(points);
        }

        public void Clear()
        {
            listPoints.Clear();
        }

        /// <summary>
        /// Returning the List struct enumerator lets foreach, including the loops in the indexers,
        /// run over an MPoints.
        /// </summary>
        public List<MPoint>.Enumerator GetEnumerator()
        {
            return listPoints.GetEnumerator();
        }
    }
}
