/*
 * Serialized record of one recorded race: who drove, which car, the race time in Date, and the
 * position frames to replay.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using play_car.preform.car;

namespace play_car.vo.ghost
{
    public struct GhostData
    {
        public bool Ghost; // 是幽灵车
        public string UserName { get; set; } // 玩家昵称
        public string UserId { get; set; } // 玩家ID
        public CarCodes CarCode { get; set; } // 汽车类型
        public float Date { get; set; } // 游戏时间
        public List<GhostFrame> Frames { get; set; } // 游戏录制
    }
}
