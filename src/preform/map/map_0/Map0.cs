/*
 * Map whose ConnerLight children under the Conner node form an ordered checkpoint chain. Entering
 * a light shows the next one and moves TargetPoint to it, and entering the last one finishes the
 * game. Each Start hides every light and shows only the first, and a DirTag given this map is
 * attached to the player car. Finishing with at least one star unlocks an achievement, the
 * GiantStoneIsland map and the Jeep.
 */
using Godot;
using System;
using System.Collections.Generic;
using play_car.global_node;
using play_car.vo;
using play_car.preform.car;
using play_car.preform.car.dir_tag;
using play_car.preform.map.conner_light;
using play_car.vo.user_data;
using play_car.util;

namespace play_car.preform.map.map_0;

public partial class Map0 : BaseMap
{
	protected override MapCode MapCode { get; set; } = MapCode.Zero;
	public Vector2 TargetPoint { get; private set; } = Vector2.Zero;
	List<ConnerLight> _connerLights = new List<ConnerLight>();
	PackedScene _tagScene = GD.Load<PackedScene>("res://preform/car/dir_tag/DirTag.tscn");

	public override void _Ready()
	{
		InitIconTag();
		base._Ready();
		InitPlayerDirTag();
	}

	private void InitPlayerDirTag()
	{
		DirTag dirTag = _tagScene.Instantiate<DirTag>();
		dirTag.Init(this);
		PlayerCar.AddChild(dirTag);
	}

	private void InitIconTag()
	{
		Node2D coners = GetNodeOrNull<Node2D>("./Conner");
		// Without a Conner node the list stays empty and Start skips the light reset.
		if (coners == null)
		{
			return;
		}
		foreach (Node child in coners.GetChildren())
		{
			if (child is ConnerLight light)
			{
				_connerLights.Add(light);
				light.CarEntered += () =>
				{
					// Order is the child order, so with three lights, entering index 0 reveals
					// index 1 and entering index 2 ends the race.
					int index = _connerLights.IndexOf(light);
					if (index == _connerLights.Count - 1)
					{
						GameFinished();
						return;
					}
					ConnerLight next = _connerLights[index + 1];
					next.ShowConner();
					TargetPoint = next.GlobalPosition;
				};
			}
		}
	}

	protected override void ConnectGameState(long state, bool replay)
	{
		GameState myState = (GameState)state;
		base.ConnectGameState(state, replay);
		if (myState == GameState.Start && _connerLights.Count > 0)
		{
			foreach (ConnerLight light in _connerLights)
			{
				light.HideConner();
			}
			_connerLights[0].ShowConner();
			TargetPoint = _connerLights[0].GlobalPosition;
		}
	}

	protected override void FinishGame(int star, float takeTime)
	{
		if (star >= 1)
		{
			GamePlatformHandler.UnlockAchievement("019bf81cc67f718697174b57e425c8c0");
			GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.GiantStoneIsland));
			GlobalManager.ResourceNode.BuyCar(CarsData.GetCarDataByCode(CarCodes.Jeep));
		}
	}
}
