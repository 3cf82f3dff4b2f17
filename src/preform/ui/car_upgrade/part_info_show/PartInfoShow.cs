/*
 * Shows one part's name and its nonzero stats as rows in a container, rebuilding the rows on every
 * call; passing null clears the panel.
 */
using Godot;
using play_car.preform.parts;

namespace play_car.preform.ui.car_upgrade.part_info_show
{
	public partial class PartInfoShow : Control
	{
		[Export] private VBoxContainer _vbox;
		[Export] private Label _name;

		public void InitData(BasePart part = null)
		{
			// QueueFree only removes children at the end of the frame, so the old rows still sit
			// in the container while the new ones are added after them.
			foreach (var child in _vbox.GetChildren())
			{
				child.QueueFree();
			}

			if (part == null)
			{
				_name.Text = "";
				return;
			}

			_name.Text = part.Data.Name;

			// A zero stat gets no row; for example, a part with Speed 5 and Acc 0 shows only the
			// speed line.
			if (part.Data.Speed != 0)
			{
				_createLabel("速度: " + part.Data.Speed);
			}

			if (part.Data.Acc != 0)
			{
				_createLabel("加速度: " + part.Data.Acc);
			}

			if (part.Data.Drift != 0)
			{
				_createLabel("抓地力: " + part.Data.Drift);
			}

			if (part.Data.No2Strength != 0)
			{
				_createLabel("氮气强度: " + part.Data.No2Strength);
			}

			if (part.Data.No2Cap != 0)
			{
				_createLabel("氮气容量: " + part.Data.No2Cap);
			}

			if (part.Data.SteeringSpeed != 0)
			{
				_createLabel("转向力: " + part.Data.SteeringSpeed);
			}

			if (!string.IsNullOrEmpty(part.Data.Describe))
			{
				var richLabel = new RichTextLabel();
				richLabel.CustomMinimumSize = new Vector2(40, 60);
				richLabel.Text = part.Data.Describe;
				_vbox.AddChild(richLabel);
			}
		}
		
		private void _createLabel(string text)
		{
			var label = new Label();
			label.Text = text;
			_vbox.AddChild(label);
		}
	}
}
