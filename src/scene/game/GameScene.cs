/*
 * Once ready, builds the map scene chosen in global game data and adds it as a child.
 */
namespace play_car.scene.game;

using Godot;
using play_car.global_node;
using play_car.preform.map;

/// <summary>
/// 游戏主场景
/// </summary>
public partial class GameScene : Node2D
{
	public override void _Ready()
	{
		base._Ready();
		// The generic Instantiate casts the root node, so the chosen scene's root must be a
		// BaseMap.
		var map=GlobalManager.GameDataNode.SelectMap.Instantiate<BaseMap>();
		AddChild( map );
	}
}
