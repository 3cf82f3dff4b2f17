// Stand-in for the Godot engine: the GUI controls. Layout is not computed; a control keeps what it
// is told, and GuiInput is emitted by whoever plays the pointer (a test).
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot
{
    public partial class Control : CanvasItem
    {
        public new class SignalName : CanvasItem.SignalName
        {
            public static readonly StringName GuiInput = "gui_input";
        }

        public delegate void GuiInputEventHandler(InputEvent @event);

        public event GuiInputEventHandler GuiInput
        {
            add => Connect(SignalName.GuiInput, Callable.CreateFromDelegate(value));
            remove => Disconnect(SignalName.GuiInput, Callable.CreateFromDelegate(value));
        }

        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 CustomMinimumSize { get; set; }

        public float RotationDegrees
        {
            get => Mathf.RadToDeg(Rotation);
            set => Rotation = Mathf.DegToRad(value);
        }

        /// <summary>
        /// Only CustomMinimumSize counts here, while Godot takes the larger of it and the control's
        /// own minimum size, such as a label's text size.
        /// </summary>
        public Vector2 GetCombinedMinimumSize() => CustomMinimumSize;

        public float GetRotation() => Rotation;

        /// <summary>
        /// The override is dropped here, while Godot stores it for the control's theme lookups.
        /// </summary>
        public void AddThemeColorOverride(StringName name, Color color)
        {
        }
    }

    public partial class Container : Control
    {
    }

    public partial class BoxContainer : Container
    {
    }

    public partial class HBoxContainer : BoxContainer
    {
    }

    public partial class VBoxContainer : BoxContainer
    {
    }

    public partial class GridContainer : Container
    {
    }

    public partial class CenterContainer : Container
    {
    }

    public partial class PanelContainer : Container
    {
    }

    public partial class Panel : Control
    {
    }

    public partial class ColorRect : Control
    {
        public Color Color { get; set; } = new(1, 1, 1);
    }

    public partial class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public partial class NinePatchRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public partial class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class RichTextLabel : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class TextEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class BaseButton : Control
    {
        public new class SignalName : Control.SignalName
        {
            public static readonly StringName Pressed = "pressed";
            public static readonly StringName Toggled = "toggled";
        }

        public event Action Pressed
        {
            add => Connect(SignalName.Pressed, Callable.From(value));
            remove => Disconnect(SignalName.Pressed, Callable.From(value));
        }

        private bool _pressed;
        private ButtonGroup _group;

        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }

        public ButtonGroup ButtonGroup
        {
            get => _group;
            set
            {
                _group?.Buttons.Remove(this);
                _group = value;
                _group?.Buttons.Add(this);
            }
        }

        /// <summary>Setting it emits Toggled, and in a group unpresses the others, as Godot does.</summary>
        public bool ButtonPressed
        {
            get => _pressed;
            // ToggleMode is not checked here, while Godot leaves a button that is not in toggle
            // mode unpressed and emits no Toggled for it.
            set
            {
                if (_pressed == value)
                {
                    return;
                }

                _pressed = value;
                if (value && _group != null)
                {
                    foreach (var other in _group.Buttons.ToList())
                    {
                        if (other != this)
                        {
                            other.ButtonPressed = false;
                        }
                    }
                }

                EmitSignal(SignalName.Toggled, value);
            }
        }

        public bool IsPressed() => _pressed;
    }

    public partial class Button : BaseButton
    {
    }

    public partial class TextureButton : BaseButton
    {
        public Texture2D TextureNormal { get; set; }

        public void SetTextureNormal(Texture2D texture) => TextureNormal = texture;
    }

    public partial class ButtonGroup : Resource
    {
        internal List<BaseButton> Buttons { get; } = new();

        public Array<BaseButton> GetButtons() => new(Buttons.Where(IsInstanceValid));

        public BaseButton GetPressedButton() => Buttons.FirstOrDefault(b => IsInstanceValid(b) && b.ButtonPressed);

        /// <summary>A group built inside a packed scene is the scene's own: each instance gets a new one.</summary>
        internal override Resource DuplicateForScene() => new ButtonGroup();
    }

    public partial class Range : Control
    {
        public new class SignalName : Control.SignalName
        {
            public static readonly StringName ValueChanged = "value_changed";
        }

        private double _min;
        private double _max = 100;
        private double _value;

        public double Step { get; set; } = 0.01;

        public double MinValue
        {
            get => _min;
            set
            {
                _min = value;
                SetValueNoSignal(_value);
            }
        }

        public double MaxValue
        {
            get => _max;
            set
            {
                _max = value;
                SetValueNoSignal(_value);
            }
        }

        /// <summary>Snapped to Step from MinValue and clamped to the range, as Godot's Range does.</summary>
        public double Value
        {
            get => _value;
            set
            {
                var old = _value;
                SetValueNoSignal(value);
                if (old != _value)
                {
                    EmitSignal(SignalName.ValueChanged, _value);
                }
            }
        }

        public double GetValue() => _value;

        public void SetValue(double value) => Value = value;

        public void SetValueNoSignal(double value)
        {
            if (Step > 0)
            {
                value = Math.Round((value - _min) / Step) * Step + _min;
            }

            _value = Math.Clamp(value, _min, Math.Max(_min, _max));
        }
    }

    public partial class Slider : Range
    {
    }

    public partial class HSlider : Slider
    {
    }

    public partial class TextureProgressBar : Range
    {
    }
}
