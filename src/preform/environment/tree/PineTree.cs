/*
 * Picks which animation a tree sprite plays once it enters the scene, chosen by the tree type set
 * on each instance in the editor.
 */
using Godot;

namespace play_car.preform.environment.tree;
public partial class PineTree : AnimatedSprite2D
{
	[Export]private TreeType _treeType;
	public override void _Ready()
	{
		base._Ready();
		// Any value not listed here starts no animation.
		switch (_treeType)
		{
			case TreeType.Yello:
				Play("yello");
				break;
			case TreeType.Green:
				Play("green");
				break;
			case TreeType.StartGreen:
				Play("start_green");
				break;
			case TreeType.White:
				Play("white");
				break;
			case TreeType.YelloGreen:
				Play("yello_green");
				break;
		}
	}
}
