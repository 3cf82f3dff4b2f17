/*
 * Collects the tab children of the container when ready, keeps exactly one of them shown as
 * selected whenever a tab is clicked, and passes the clicked tab's code outward as
 * UpgradeSelected.
 */
using Godot;
using System;
using System.Collections.Generic;
using Array = Godot.Collections.Array;
using Dictionary = Godot.Collections.Dictionary;
using play_car.preform.ui.car_upgrade.upgrade_tabs.upgrade_tab;
using play_car.vo;

namespace play_car.preform.ui.car_upgrade.upgrade_tabs
{
	public partial class UpgradeTabs : Control
	{
		[Export] private VBoxContainer _vbox;

		private List<UpgradeTab> _tabs = new List<UpgradeTab>();
		
		// 组件的本质就是事件，只要通知我（外部）就行
		[Signal]//当你的信号有参数时 下面定义签名必须带上同名同参的委托
		private delegate void UpgradeSelectedEventHandler(string code);
		
		public override void _Ready()
		{
			base._Ready();

			// Only direct children that are UpgradeTab are tracked; tabs added after ready are
			// not.
			foreach (var node in _vbox.GetChildren())
			{
				if(node is UpgradeTab tab)
				{
					_tabs.Add(tab);
					tab.Connect(UpgradeTab.SignalName.TabStateChanged,Callable.From<string>((code)=>
					{
						TapStateChanged(tab);
						// 继续向外通知信号
						EmitSignal(SignalName.UpgradeSelected,code);
					}));
				}
			}
		}

		/// <summary>
		/// Compares by reference, so the clicked tab is selected and every other tracked tab is
		/// deselected.
		/// </summary>
		private void TapStateChanged(UpgradeTab tab)
		{
			foreach (var _tab in _tabs)
			{
				if(tab == _tab)
				{
					_tab.TabStateChange(true);
				}
				else
				{
					_tab.TabStateChange(false);
				}
			}
		}
	}
}
