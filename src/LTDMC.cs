// 雷赛运动控制库-MC模块类定义
namespace Emotion
{
    public partial class LTDMC
    {
    }

    /// <summary>
    /// Per-axis limit distances, twenty slots per direction, all 0.0 until filled.
    /// </summary>
    public class MCSysParam
    {
        // 坐标轴到达限位距离
        public double[] PositiveMaxDist = new double[20];
        public double[] NegativeMaxDist = new double[20];
    }
}
