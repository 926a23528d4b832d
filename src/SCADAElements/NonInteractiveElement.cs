/*
 * Provides the base for diagram elements that are only drawn, with colour and direction, plus
 * concrete kinds that add nothing but a display name and a typed view-model constructor. Each
 * setter acts only on a real change: it reports the coming change to ParentEntity, stores the
 * value and raises PropertyChanged. Changing DirectionIndex also resizes the parent view model.
 * Both values round-trip through XML attributes written after the base ones.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Base of drawn-only elements (no Modbus state): colour and direction. Direction 0 and 2 keep
    /// the parent's dh by dw cells of 25, 1 and 3 swap them.
    /// </summary>
    abstract class NonInteractiveElement : SCADAElement
    {
        private int colorIndex;
        private int directionIndex;

        /// <summary>
        /// base(parent) runs first, so ParentEntity is ready when ColorIndex is set. The field
        /// starts at 0, so setting 5 counts as a change and goes through the notifications.
        /// DirectionIndex stays 0, and the parent is not resized here.
        /// </summary>
        protected NonInteractiveElement(DiagramNonInteractiveElementViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            ColorIndex = 5;
        }

        public int ColorIndex
        {
            get => colorIndex;
            set
            {
                if (colorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(nameof(ColorIndex));
                    colorIndex = value;
                    NotifyPropertyChanged(nameof(ColorIndex));
                }
            }
        }

        public int DirectionIndex
        {
            get => directionIndex;
            set
            {
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(nameof(DirectionIndex));
                    directionIndex = value;
                    NotifyPropertyChanged(nameof(DirectionIndex));
                    // ParentEntity must be a DiagramSCADAElementViewModel here, or the cast
                    // throws.
                    var parent = (DiagramSCADAElementViewModel)ParentEntity;
                    // Even directions keep dh by dw, and odd ones, negative odd values included,
                    // swap them. With dh 2 and dw 4, direction 0 gives height 50 and width 100,
                    // and direction 1 gives height 100 and width 50.
                    if (directionIndex % 2 == 0)
                    {
                        parent.Height = 25d * parent.dh;
                        parent.Width = 25d * parent.dw;
                    }
                    else
                    {
                        parent.Height = 25d * parent.dw;
                        parent.Width = 25d * parent.dh;
                    }
                }
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(nameof(ColorIndex), ColorIndex);
            xelement.SetAttributeValue(nameof(DirectionIndex), DirectionIndex);
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // A missing or non-integer attribute leaves the current value, so a file without these
            // attributes keeps colour 5 and direction 0.
            if (int.TryParse((string)xelement.Attribute(nameof(ColorIndex)), out int color))
                ColorIndex = color;
            // Loading goes through the setter, so a stored odd direction resizes the parent just
            // as an edit would.
            if (int.TryParse((string)xelement.Attribute(nameof(DirectionIndex)), out int direction))
                DirectionIndex = direction;
        }
    }

    /// <summary>Тележка.</summary>
    internal sealed class Truck : NonInteractiveElement
    {
        public static readonly string TypeName = "Тележка";
        /// <summary>
        /// Like the other kinds below, Truck adds only its display name; the constructor's
        /// parameter type ties it to one view model.
        /// </summary>
        public Truck(DiagramTruckViewModel parent) : base(parent) { }
    }

    /// <summary>Стрелка.</summary>
    internal sealed class ArrowOT : NonInteractiveElement
    {
        public static readonly string TypeName = "Стрелка";
        public ArrowOT(DiagramArrowOTViewModel parent) : base(parent) { }
    }

    /// <summary>Стрелка-треугольник.</summary>
    internal sealed class ArrowTriangle : NonInteractiveElement
    {
        public static readonly string TypeName = "Стрелка-треугольник";
        public ArrowTriangle(DiagramArrowTriangleViewModel parent) : base(parent) { }
    }

    /// <summary>Однофазный двигатель.</summary>
    internal sealed class Engine1Phase : NonInteractiveElement
    {
        public static readonly string TypeName = "Однофазный двигатель";
        public Engine1Phase(DiagramEngine1PhaseViewModel parent) : base(parent) { }
    }

    /// <summary>Трёхфазный двигатель.</summary>
    internal sealed class Engine3Phase : NonInteractiveElement
    {
        public static readonly string TypeName = "Трёхфазный двигатель";
        public Engine3Phase(DiagramEngine3PhaseViewModel parent) : base(parent) { }
    }

    /// <summary>Генератор.</summary>
    internal sealed class EngineGen : NonInteractiveElement
    {
        public static readonly string TypeName = "Генератор";
        public EngineGen(DiagramEngineGenViewModel parent) : base(parent) { }
    }

    /// <summary>Синхронный компенсатор.</summary>
    internal sealed class EngineS : NonInteractiveElement
    {
        public static readonly string TypeName = "Синхронный компенсатор";
        public EngineS(DiagramEngineSViewModel parent) : base(parent) { }
    }

    /// <summary>Асинхронный компенсатор.</summary>
    internal sealed class EngineA : NonInteractiveElement
    {
        public static readonly string TypeName = "Асинхронный компенсатор";
        public EngineA(DiagramEngineAViewModel parent) : base(parent) { }
    }

    /// <summary>ОПН.</summary>
    internal sealed class OPN : NonInteractiveElement
    {
        public static readonly string TypeName = "ОПН";
        public OPN(DiagramOPNViewModel parent) : base(parent) { }
    }

    /// <summary>Заземление.</summary>
    internal sealed class Ground : NonInteractiveElement
    {
        public static readonly string TypeName = "Заземление";
        /// <summary>
        /// Ground, the last kind, follows the same pattern and inherits all saving, loading and
        /// resizing from the base.
        /// </summary>
        public Ground(DiagramGroundViewModel parent) : base(parent) { }
    }
}
