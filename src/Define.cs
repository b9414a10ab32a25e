/*
 * Declares the shared enumerations for the machine: axis indices, run and system modes, run
 * status, bit numbers for two digital input banks and two output banks, the preset Z positions and
 * the work stations. The numbers themselves carry the meaning, since they are written explicitly
 * and many are not contiguous, so changing one changes which channel a name refers to.
 */
using System.Collections.Generic; using System.Linq; using System.Text;

namespace Emotion
{
    public enum Axis
    {
        左组装X = 0,
        右组装X = 1,
        镜筒X = 2,
        镜筒Y = 3,
        左镜片X = 4,
        左镜片Y = 5,
        右镜片X = 6,
        右镜片Y = 7,
        左R = 8,
        右R = 9,
        X = 10,
        Y = 11,
        Z = 12,
        R = 13,
        /// <summary>
        /// IDLE is -1, outside the 0 to 13 range the other members use, so it cannot be mistaken
        /// for any of them.
        /// </summary>
        IDLE = -1,
    }
    public enum RUNMODE
    {
        LinkAge = 0,
        Sym_Absolute = 1,//相对于0点绝对运动
        Sym_Relative = 2,//相对运动
        Sym_InpMove = 3,//定位运动
    }
    public enum SystemMode
    {
        Auto = 0,
        Manul = 1,
    }

    public enum SystemStatus
    {
        IDLE = 0,
        RUN = 1,
        PAUSE = 2,
        EMG_PAUSE = 3,
    }

    public enum Input
    {
        左吸嘴真空 = 3,
        左吸嘴气缸下 = 4,
        左吸嘴气缸上 = 5,
        右吸嘴真空 = 9,
        /// <summary>
        /// On this side the down sensor is bit 11 and the up sensor bit 10, the reverse of the left
        /// pair at 4 and 5.
        /// </summary>
        右吸嘴气缸下 = 11,
        右吸嘴气缸上 = 10,
        X报警输出 = 24,
        Y报警输出 = 25,
        Z报警输出 = 26,
        R报警输出 = 27,
        左送料器点动 = 28,
        左送料器压紧 = 29,
        左送料器清零 = 30,
        急停 = 31,
    }
    public enum Input2
    {
        左送料器气缸下 = 2,
        左送料器气缸上 = 3,
        右送料器气缸下 = 4,
        右送料器气缸上 = 5,

        左收放料光纤 = 8,
        夹具真空表 = 9,

        上左接近开关 = 10,
        上右接近开关 = 11,

        顶升磁性开关上 = 16,
        顶升磁性开关下 = 17,

        右收放料光纤 = 20,
        下左接近开关 = 22,
        下右接近开关 = 23,

        右送料器点动 = 24,
        右送料器压紧 = 25,
        右送料器清零 = 26,
        启动 = 28,
        暂停 = 29,
        停止 = 30,
        急停2 = 31,
    }
    public enum Output
    {
        NONE = -1,
        红灯 = 0,
        黄灯 = 1,
        绿灯 = 2,

        上相机外触发 = 3,

        使能X轴 = 4,
        使能Y轴 = 5,
        使能Z轴 = 6,
        使能R轴 = 7,
        X轴报警清除 = 8,
        Y轴报警清除 = 9,
        Z轴报警清除 = 10,
        R轴报警清除 = 11,
        Z轴刹车 = 12,
        上皮带线 = 13,
        下皮带线 = 14,
        下相机外触发 = 15,
    }

    public enum Output2
    {
        皮带线上左气缸 = 0,
        皮带线上右气缸 = 1,
        皮带线下左气缸 = 2,
        皮带线下右气缸 = 3,
        夹具气缸 = 4,
        夹具真空 = 5,

        左压紧气缸 = 6,
        左压料真空 = 7,
        右压紧气缸 = 8,
        右压料真空 = 9,
        左吸嘴气缸 = 10,
        左吸嘴真空 = 11,
        左吸嘴吹气 = 12,
        右吸嘴气缸 = 13,
        右吸嘴真空 = 14,
        右吸嘴吹气 = 15,
    }

    /// <summary>
    /// Members after 回零 are numbered implicitly from 1 in declaration order, so 抛料位 is 12, and
    /// inserting a member renumbers every member after it.
    /// </summary>
    public enum ZPOS { NONE = -1, 回零 = 0, 待机位, 取料位1, 标定取料位, 组装位, 标定下相机位, 连续向上, 连续向下, 产品组装位到待机位, 标定组装位, 标定取回位, 标定放回取料位, 抛料位  };
    public enum Station { None = 0, 左工位 = 1, 右工位 = 2 }
}
