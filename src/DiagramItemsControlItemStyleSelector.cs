/*
 * Picks a WPF style for each diagram item container from the runtime type of the item's view
 * model, looking the style up by key in the application's resources. One shared instance is
 * created in the static constructor and exposed through Instance. SelectStyle first checks that
 * the container belongs to an ItemsControl, then runs an ordered chain of type checks where the
 * first match wins. Items of any unlisted type get a null style.
 */
using KIWIMonitor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace KIWIMonitor
{
    /// <summary>
    /// Источник стилей для списка элементов.
    /// </summary>
    public class DiagramItemsControlItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Статический конструктор.
        /// </summary>
        static DiagramItemsControlItemStyleSelector()
        {
            // Runs once, before the type is first used, so every caller gets the same selector
            // instance.
            Instance = new DiagramItemsControlItemStyleSelector();
        }

        /// <summary>
        /// The setter is private, so only the static constructor assigns it and callers share this
        /// one object instead of creating their own.
        /// </summary>
        public static DiagramItemsControlItemStyleSelector Instance { get; private set; }

        /// <summary>
        /// Выбор стиля для списка элементов,
        /// указан в разметке DiagramsPage.
        /// </summary>
        /// <param name="item">Элемент контейнера.</param>
        /// <param name="container">Контейнер (ItemsControl).</param>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Returns the ItemsControl that generated this container, or null if the container was
            // not produced by an ItemsControl.
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            Style style = null;
            // A container outside any ItemsControl is treated as a usage error rather than quietly
            // getting a default style.
            if(itemsControl is null)
            {
                throw new InvalidOperationException("DiagramItemsControlItemStyleSelector: не найден ItemsControl.");
            }
            // Because the checks run in order, a view model that matches several of the listed
            // types gets the style of the earliest matching branch.
            if (item is ViewModels.DiagramLineViewModel)
            {
                // FindResource throws if the key is not found in the application resources, so
                // each key used here must be defined there.
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramRectangleViewModel)
            {
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramShapeViewModel)
            {
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramLabelEViewModel)
            {
                // Labels are the only branch here that ends with a style key other than the shared
                // functional-element style.
                style = (Style)Application.Current.FindResource("DiagramLabelEContentPresenterStyle");
            }
            else if (item is DiagramAOSViewModel)
            {
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramBOSViewModel)
            {
                style = (Style)Application.Current.FindResource("DiagramBOSContentPresenterStyle");
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramTUButtonViewModel)
            {
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }
            else if (item is DiagramDeviceSwitchVVDynamicTruckViewModel ||
                     item is DiagramDeviceSwitchVVStaticTruckViewModel ||
                     item is DiagramDeviceSwitchUZTViewModel ||
                     item is DiagramDeviceSwitchOZTViewModel ||
                     item is DiagramDeviceSwitchVVtViewModel ||
                     item is DiagramDeviceSwitchVVViewModel ||

                     item is DiagramKnifeViewModel ||
                     item is DiagramShortCircuiterViewModel ||
                     item is DiagramSeparatorViewModel ||
                     item is DiagramDisconnectorViewModel ||
                     item is DiagramPowerArrowViewModel ||
                     item is DiagramDischargerViewModel ||
                     item is DiagramFuseViewModel ||
                     item is DiagramGroundViewModel ||
                     item is DiagramOPNViewModel ||
                     item is DiagramArrowOTViewModel ||
                     item is DiagramArrowTriangleViewModel ||
                     item is DiagramDeviceSwitchTNViewModel ||
                     item is DiagramDeviceSwitch2TNViewModel ||
                     item is DiagramDeviceSwitch4TNViewModel ||
                     item is DiagramTruckViewModel ||

                     item is DiagramSOPTLaurelViewModel ||
                     item is DiagramSOPTABViewModel ||
                     item is DiagramSOPTFuzeViewModel ||
                     item is DiagramSOPTCircuitBreakerViewModel ||
                     item is DiagramSOPTBreakerViewModel ||
                     item is DiagramEngine1PhaseViewModel ||
                     item is DiagramEngine3PhaseViewModel ||
                     item is DiagramEngineGenViewModel ||
                     item is DiagramEngineSViewModel ||
                     item is DiagramEngineAViewModel ||
                     item is DiagramSOPTContactorViewModel)
            {
                // Every device type in this list uses the same functional-element presenter style
                // as lines, rectangles and shapes.
                style = (Style)Application.Current.FindResource("DiagramFunctionalElementContentPresenterStyle");
            }

            // The style stays null when the item matches none of the checks, for example a null
            // item or a plain string, so no explicit style is set on the container.
            return style;
        }
    }
}
