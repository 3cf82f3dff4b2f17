/*
 * Car type Five disables nitrous refreshes by overriding UpdateNo2 with an empty body, and applies
 * part bonuses by adding each known part's stats onto the given car data.
 */
using Godot;
using System;
using Godot.Collections;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.car.car_5
{
    public partial class Car5 : BaseCars
    {
        /// <summary>
        /// 车辆编码
        /// </summary>
        public override CarCodes CarCode { get; protected set; } = CarCodes.Five;

        /// <summary>
        /// 更新 No2 刷新速度调用
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="force"></param>
        public override void UpdateNo2(float amount, bool force = false)
        {
            // 短路
        }

        /// <summary>
        /// 配件补充
        /// </summary>
        /// <param name="carData"></param>
        /// <param name="parts"></param>
        /// <returns></returns>
        public override CarData PartsSup(CarData carData, Array<PartCode> parts)
        {
            // Every listed part is applied in turn, so a code listed twice adds its bonuses twice;
            // codes missing from PartsData.AllParts are skipped.
            foreach (PartCode partCode in parts)
            {
                if (PartsData.AllParts.TryGetValue(partCode, out var partData))
                {
                    // 加速度
                    carData.AccelerationFactor += partData.Acc;
                    // 漂移值
                    carData.DriftFactor += partData.Drift;
                    // 基础速度
                    carData.MaxSpeed += partData.Speed;
                    // 氮气最大容量
                    carData.No2 += partData.No2Cap;
                    // 转向速度
                    carData.SteeringSpeed += partData.SteeringSpeed;
                }
            }

            // The adjusted carData is returned; with an empty list or no matching parts it comes
            // back unchanged.
            return carData;
        }
    }
}
