/*
 * Holds one race's replay input frames together with its end-of-race results: grades, result text,
 * rewards, CollCount, star level and next-level time.
 */
using System.Collections.Generic;
using play_car.preform.page.finish_game;

namespace play_car.vo.ghost
{
    public class InputHistory
    {
        public List<ReplayFrame> HistoryInput { get; } = new();
        public List<UserGrade> Grades { get; set; } = new();
        public string ResultText { get; set; }
        public List<RewardHistory> RewardItems { get; set; } = new();
        public int CollCount { get; set; }
        public float Timestamp;
        public int StarLevel;
        public float NextLevelTime;
    }
}
