using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using KIWIMonitor.SCADAElements;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Базовый класс представления моделей элементов SCADA.
    /// </summary>
    internal abstract class DiagramSCADAElementViewModel : DiagramEntityViewModel
    {
        #region Construction

        /// <summary>
        /// Создать базовый объект модели представления элемента SCADA.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        protected DiagramSCADAElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // The resource must exist in the application resources and be a SolidColorBrush,
            // otherwise the cast fails while the element is being constructed.
            Fill = (SolidColorBrush)Application.Current.Resources["NormalFunctionalElementBackgroundBrush"];
            StrokeThickness = 1;
            TextBoxHeight = 20;
            ImageFontSize = 14;
            FontSize = 11;
            ImageFontFamily = new FontFamily("Arial");
            FontFamily = new FontFamily("Tahoma");
            // The default width is 50. Subclasses run after this constructor, so their Width and
            // Height replace it.
            Width = 50;
        }

        #endregion

        #region Creation

        /// <summary>
        /// Создать модель представления на основе элемента переноса.
        /// </summary>
        /// <param name="dragObject">Элемент переноса.</param>
        /// <param name="parentDiagram">Родительская схема.</param>
        /// <returns>Модель представления элемента SCADA.</returns>
        public static DiagramSCADAElementViewModel CreateFromDragObject(DragObject dragObject, DiagramViewModel parentDiagram)
        {
            // The content type name is used twice: once to choose the view model and once to build
            // the attributes class, so both must share the same short name.
            var result = (DiagramSCADAElementViewModel)CreateByName(dragObject.ContentType.Name, parentDiagram);
            result.CreateAttributesObject(dragObject.ContentType.Name);
            return result;
        }

        /// <summary>
        /// Создать объект атрибутов элемента.
        /// </summary>
        /// <param name="typeName">Имя типа.</param>
        private void CreateAttributesObject(string typeName)
        {
            // The attributes type is found by name in KIWIMonitor.SCADAElements and must have a
            // constructor that takes this view model. Type.GetType returns null for an unknown
            // name, which makes CreateInstance throw.
            var className = "KIWIMonitor.SCADAElements." + typeName;
            Attributes = (SCADAElement)Activator.CreateInstance(Type.GetType(className), this);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Высота текстового поля элемента в схеме.
        /// </summary>
        private double _textBoxHeight;

        /// <summary>
        /// Толщина контура элемента.
        /// </summary>
        private double _strokeThickness;

        /// <summary>
        /// Размер шрифта элемента.
        /// </summary>
        private double _imageFontSize;

        /// <summary>
        /// Размер шрифта внизу под элементом.
        /// </summary>
        private double _fontSize;

        /// <summary>
        /// Фон функционального элемента.  
        /// </summary>
        private Brush _fill = new SolidColorBrush();

        /// <summary> 
        /// Тип шрифта элемента. 
        /// </summary>
        private FontFamily _imageFontFamily = new FontFamily();

        /// <summary>
        /// Тип шрифта внизу под элементом.
        /// </summary>
        private FontFamily _fontFamily = new FontFamily();

        #endregion

        #region Properties

        /// <summary>  
        /// Высота текстового поля элемента в схеме.
        /// </summary>
        public double TextBoxHeight
        {
            get
            {
                return _textBoxHeight;
            }
            set
            {
                if (_textBoxHeight != value)
                {
                    _textBoxHeight = value;
                    NotifyPropertyChanged("TextBoxHeight");
                }
            }
        }

        /// <summary>
        /// Фон функционального элемента.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return _fill;
            }

            set
            {
                // _fill starts as a non-null brush, so Equals can be called; a null value passes
                // the check and is stored, after which the next set would throw.
                if (!_fill.Equals(value))
                {
                    _fill = value;
                    NotifyPropertyChanged("Fill");
                }
            }
        }

        /// <summary>
        /// Толщина контура элемента.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return _strokeThickness;
            }

            set
            {
                if (_strokeThickness != value)
                {
                    _strokeThickness = value;
                    NotifyPropertyChanged("StrokeThickness");
                }
            }
        }

        /// <summary>
        /// Размер шрифта элемента.
        /// </summary>
        public double ImageFontSize
        {
            get
            {
                return _imageFontSize;
            }

            set
            {
                if (_imageFontSize != value)
                {
                    _imageFontSize = value;
                    NotifyPropertyChanged("ImageFontSize");
                }
            }
        }

        /// <summary>
        /// Размер шрифта внизу под элементом.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _fontSize;
            }

            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    NotifyPropertyChanged("FontSize");
                }
            }
        }

        /// <summary>
        /// Тип шрифта элемента.
        /// </summary>
        public FontFamily ImageFontFamily
        {
            get
            {
                return _imageFontFamily;
            }

            set
            {
                // Assigning null gets stored, and the next set would then throw because Equals is
                // called on a null field.
                if (!_imageFontFamily.Equals(value))
                {
                    _imageFontFamily = value;
                    NotifyPropertyChanged("ImageFontFamily");
                }
            }
        }

        /// <summary>
        /// Тип шрифта внизу под элементом.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return _fontFamily;
            }

            set
            {
                // The same rule applies here: once null is stored, the next set throws.
                if (!_fontFamily.Equals(value))
                {
                    _fontFamily = value;
                    NotifyPropertyChanged("FontFamily");
                }
            }
        }

        /// <summary>
        /// Внутренний уникальный идентификатор
        /// </summary>
        public int ElementId
        {
            get;
            set;
        }

        /// <summary>
        /// Расстояние между выбранным якорем и входом элемента для расчета направления стрелки
        /// </summary>
        public int DistanceToInput
        {
            get;
            set;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // The XML element name selects the attributes class, so the tag written in ToXElement
            // must equal the SCADAElements type name. The base is read first, before the
            // attributes replace any existing attributes object.
            CreateAttributesObject(xelement.Name.ToString());
            this.Attributes.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        protected override XElement ToXElement(XElement xelement)
        {
            // The attributes write into the element before the base does, so both share the one
            // XElement whose name is the type key.
            this.Attributes.ToXElement(xelement);

            return base.ToXElement(xelement);
        }

        #endregion

        #region

        /// <summary>
        /// Size in grid cells; subclasses multiply it by 25 to get Width and Height. It is a float
        /// so that fractional sizes such as 9.2 are possible.
        /// </summary>
        public float dw = 1;

        public float dh = 1;

        #endregion
    }
}
