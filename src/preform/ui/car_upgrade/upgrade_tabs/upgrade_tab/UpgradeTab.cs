/*
 * One clickable tab that draws its exported name vertically and switches between a default and a
 * selected texture. A click only emits the tab's code; the owner decides the selection and calls
 * TabStateChange back.
 */
using Godot;
using System;

namespace play_car.preform.ui.car_upgrade.upgrade_tabs.upgrade_tab
{
    public partial class UpgradeTab : Control
    {
        [Export] private TextureRect _default;
        [Export] private TextureRect _selectTexture;
        [Export]  private bool _open;
        [Export] private String _name;
        [Export] private String _code;
        [Export] private Label _nameLabel;
        
        [Signal]
        private delegate void TabStateChangedEventHandler(string tab);

        public override void _Ready()
        {
            base._Ready();

            String newName = "";
            // Puts each character on its own line; for example, "ab" becomes "a\nb\n" and then
            // "a\nb" after the trim.
            foreach (var c in _name)
            {
                newName = newName + c + "\n";
            }

            newName = newName.TrimEnd('\n');
            _nameLabel.Text = newName;

            // The starting look comes from the exported _open flag.
            TabStateChange(_open);
        }

        private void _on_default_gui_input(InputEvent @event)
        {
            // The click does not change this tab's look here; that waits for the owner's
            // TabStateChange call.
            if (@event.IsActionPressed("click"))
            {
                EmitSignal(SignalName.TabStateChanged,_code);
            }
        }

        public void TabStateChange(bool isSelected)
        {
            if (isSelected)
            {
                _selectTexture.Show();
                _default.Hide();
            }
            else
            {
                _selectTexture.Hide();
                _default.Show();
            }
        }
    }
}
