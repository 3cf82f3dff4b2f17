/*
 * Starts one named animation on a tree sprite when it becomes ready, mapped from the tree type
 * exported for the editor.
 */
using Godot;

namespace play_car.preform.environment.tree;
public partial class Tree1 : AnimatedSprite2D
{
	/// <summary>
	/// Instances left unset play the green animation.
	/// </summary>
	[Export] private TreeType _treeType = TreeType.Green;

	public override void _Ready()
	{
		base._Ready();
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
