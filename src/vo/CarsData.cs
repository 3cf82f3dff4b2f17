/*
 * Holds a fixed catalogue of eight cars keyed by CarCodes. Each entry has a display name, handling
 * numbers, a slot count and image and scene resource paths, and all but one have a price. Callers
 * look a car up with GetCarDataByCode, which reads the shared static AllCars dictionary; nothing
 * in this class changes it after the initializer builds it. Fields an entry leaves out keep
 * whatever default CarData gives them, and Name need not match the key, as YuYan is named S1600.
 */
using System.Collections.Generic;
using play_car.preform.car;
using play_car.vo.user_data;

namespace play_car.vo;

/// <summary>
/// Marked abstract so it cannot be instantiated; it only serves as a holder for static members.
/// </summary>
public abstract class CarsData
{
    /// <summary>
    /// Looks the code up in AllCars with GetValueOrDefault, so a code with no entry yields
    /// default(CarData) instead of throwing, and callers must handle that result. For example,
    /// CarCodes.Jeep returns the entry with MaxSpeed 220, PriceType Coin and Price 249.
    /// </summary>
    public static CarData GetCarDataByCode(CarCodes carCode)
    {
        return AllCars.GetValueOrDefault(carCode);
    }

    /// <summary>
    /// Built once by the static field initializer; each key equals the CarCode inside its entry,
    /// and because the collection initializer calls Add, a repeated key makes the first use of the
    /// type fail. Only Yellow sets DefaultX (24) and SlotCount 3, and every other car has 4 slots.
    /// Yellow sets no PriceType or Price, Jeep is the only car priced in Coin, and the remaining
    /// six cost 29 or 39 Diamond. Yellow and Jeep leave No2Strength unset, the others use 1.2 to
    /// 1.5, and only Five has a Describe text.
    /// </summary>
    public static Dictionary<CarCodes, CarData> AllCars = new()
    {
        {
            CarCodes.Yellow, new CarData
            {
                Name = "教练车",
                DefaultX = 24,
                CarCode = CarCodes.Yellow,
                MaxSpeed = 200,
                AccelerationFactor = 150,
                DriftFactor = 0.02f,
                SteeringSpeed = 250,
                No2 = 25,
                SlotCount = 3,
                CarShow = "res://assets/images/cars/car_0/car_show.png",
                SpritePath = "res://assets/images/cars/car_0/car/",
                CarNodePath = "res://preform/car/car_one/CarOne.tscn",
            }
        },
        { CarCodes.Jeep, new CarData
        {
            Name = "狂野吉普",
            CarCode = CarCodes.Jeep,
            MaxSpeed = 220,
            AccelerationFactor = 130,
            DriftFactor = 0.016f,
            SteeringSpeed = 245,
            No2 = 30,
            SlotCount = 4,
            CarShow = "res://assets/images/cars/car_1/car_show.png",
            SpritePath = "res://assets/images/cars/car_1/car/",
            CarNodePath = "res://preform/car/car_two/CarTwo.tscn",
            PriceType = PriceType.Coin,
            Price = 249
        } },
        {
            CarCodes.R001, new CarData
            {
                Name = "R001",
                CarCode = CarCodes.R001,
                MaxSpeed = 210,
                AccelerationFactor = 140,
                DriftFactor = 0.015f,
                SteeringSpeed = 250,
                No2 = 28,
                SlotCount =4,
                No2Strength = 1.4f,
                CarShow = "res://assets/images/cars/car_2/car_show.png",
                SpritePath = "res://assets/images/cars/car_2/car/",
                CarNodePath = "res://preform/car/car_3/CarThree.tscn",
                PriceType = PriceType.Diamond,
                Price = 29
            }
        },
        {
            CarCodes.YuYan, new CarData
            {
                Name = "S1600",
                CarCode = CarCodes.YuYan,
                MaxSpeed = 200,
                AccelerationFactor = 150,
                DriftFactor = 0.013f,
                SteeringSpeed = 250,
                No2 = 30,
                SlotCount =4,
                No2Strength = 1.4f,
                CarShow = "res://assets/images/cars/car_yuyan/yuyan.png",
                SpritePath = "res://assets/images/cars/car_yuyan/car/",
                CarNodePath = "res://preform/car/car_yuyan/CarYuYan.tscn",
                PriceType = PriceType.Diamond,
                Price = 29
            }
        },
        {
            CarCodes.Blue, new CarData
            {
                Name = "B800",
                CarCode = CarCodes.Blue,
                MaxSpeed = 220,
                AccelerationFactor = 160,
                DriftFactor = 0.018f,
                SteeringSpeed = 230,
                No2 = 40,
                SlotCount = 4,
                No2Strength = 1.2f,
                CarShow = "res://assets/images/cars/car_blue/showImg.png",
                SpritePath = "res://assets/images/cars/car_blue/car/",
                CarNodePath = "res://preform/car/car_blue/CarBlue.tscn",
                PriceType = PriceType.Diamond,
                Price = 39
            }
        },
        {
            CarCodes.R002, new CarData
            {
                Name = "R002",
                CarCode = CarCodes.R002,
                MaxSpeed = 220,
                AccelerationFactor = 150,
                DriftFactor = 0.017f,
                SteeringSpeed = 230,
                No2 = 35,
                SlotCount = 4,
                No2Strength = 1.3f,
                CarShow = "res://assets/images/cars/car_r002/showImg.png",
                SpritePath = "res://assets/images/cars/car_r002/car/",
                CarNodePath = "res://preform/car/car_r_002/CarR002.tscn",
                PriceType = PriceType.Diamond,
                Price = 39
            }
        },
        {
            CarCodes.B001, new CarData
            {
                Name = "B001",
                CarCode = CarCodes.B001,
                MaxSpeed = 190,
                AccelerationFactor = 150,
                DriftFactor = 0.015f,
                SteeringSpeed = 250,
                No2 = 28,
                SlotCount = 4,
                No2Strength = 1.5f,
                CarShow = "res://assets/images/cars/car_b001/showImg.png",
                SpritePath = "res://assets/images/cars/car_b001/car/",
                CarNodePath = "res://preform/car/car_b001/CarB001.tscn",
                PriceType = PriceType.Diamond,
                Price = 39
            }
        },
        {
            CarCodes.Five, new CarData
            {
                Name = "F001",
                CarCode = CarCodes.Five,
                MaxSpeed = 200,
                AccelerationFactor = 145,
                DriftFactor = 0.015f,
                SteeringSpeed = 240,
                No2 = 10,
                SlotCount = 4,
                No2Strength = 1.3f,
                CarShow = "res://assets/images/cars/car_5/show.png",
                SpritePath = "res://assets/images/cars/car_5/car/",
                CarNodePath = "res://preform/car/car_5/Car5.tscn",
                PriceType = PriceType.Diamond,
                Describe = "不消耗氮气，氮气强度无法修改",
                Price = 29
            }
        },
    };
}
