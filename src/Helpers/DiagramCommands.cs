/*
 * Defines the diagram editor's routed UI commands, one shared instance each, built by static field
 * initializers when the class is first used and handed out by read-only static properties. Each
 * command gets display text (in Russian), a command name and this class as owner type. A command
 * does nothing by itself and takes effect only where a CommandBinding or command source refers to
 * the same instance. Most backing fields are private, but startMonitoring and fullScreen are
 * public, so they can be reached as fields or through their properties.
 */
using System.Windows.Input;

namespace KIWIMonitor.Helpers
{
    public static class DiagramCommands
    {
        /// <summary>
        /// Arrangement commands: grouping, z-order changes, edge alignment, centring and
        /// distribution. The first constructor argument is the command's Text, which menus and
        /// buttons can show, and the second its Name.
        /// </summary>
        private static RoutedUICommand group = new RoutedUICommand("Сгруппировать", "Group", typeof(DiagramCommands));
        private static RoutedUICommand ungroup = new RoutedUICommand("Разгруппировать", "Ungroup", typeof(DiagramCommands));
        private static RoutedUICommand bringForward = new RoutedUICommand("Вперёд", "BringForward", typeof(DiagramCommands));
        private static RoutedUICommand bringToFront = new RoutedUICommand("На передний план", "BringToFront", typeof(DiagramCommands));
        private static RoutedUICommand sendBackward = new RoutedUICommand("Назад", "SendBackward", typeof(DiagramCommands));
        private static RoutedUICommand sendToBack = new RoutedUICommand("На задний план", "SendToBack", typeof(DiagramCommands));
        private static RoutedUICommand alignTop = new RoutedUICommand("Выровнять по верхнему краю", "AlignTop", typeof(DiagramCommands));
        private static RoutedUICommand alignBottom = new RoutedUICommand("Выровнять по нижнему краю", "AlignBottom", typeof(DiagramCommands));
        private static RoutedUICommand alignLeft = new RoutedUICommand("Выровнять по левому краю", "AlignLeft", typeof(DiagramCommands));
        private static RoutedUICommand alignRight = new RoutedUICommand("Выровнять по правому краю", "AlignRight", typeof(DiagramCommands));
        private static RoutedUICommand centreHorizontally = new RoutedUICommand("Центрировать по горизонтали", "CentreHorizontally", typeof(DiagramCommands));
        private static RoutedUICommand  centreVertically = new RoutedUICommand("Центрировать по вертикали", "CentreVertically", typeof (DiagramCommands));
        /// <summary>
        /// The field and Name keep the spelling MultyCopy; code that looks the command up by Name
        /// must use it as written.
        /// </summary>
        private static RoutedUICommand multyCopy = new RoutedUICommand("Мультикопия", "MultyCopy", typeof(DiagramCommands));
        private static RoutedUICommand distributeHorizontally = new RoutedUICommand("Распределить по горизонтали", "DistributeHorizontally", typeof(DiagramCommands));
        private static RoutedUICommand distributeVertically = new RoutedUICommand("Распределить по вертикали", "DistributeVertically", typeof(DiagramCommands));

        /// <summary>
        /// This block covers editing modes (line, shape, text box, selection) and whole-diagram
        /// actions: monitoring, uploading to a device, renaming and removing.
        /// </summary>
        private static RoutedUICommand setLineDrawingMode = new RoutedUICommand("Режим рисования линии", "SetLineDrawingMode", typeof(DiagramCommands));
        private static RoutedUICommand setRectangleDrawingMode = new RoutedUICommand("Режим рисования фигуры", "SetRectangleDrawingMode", typeof(DiagramCommands));
        private static RoutedUICommand setTextBoxDrawingMode = new RoutedUICommand("Режим вставки текста", "SetTextBoxDrawingMode", typeof(DiagramCommands));
        private static RoutedUICommand setSelectionMode = new RoutedUICommand("Режим выбора объекта", "SetSelectionMode", typeof(DiagramCommands));
        public static RoutedUICommand startMonitoring = new RoutedUICommand("Запустить мониторинг", "StartMonitoring", typeof(DiagramCommands));
        private static RoutedUICommand uploadToDevice = new RoutedUICommand("Загрузить схему в устройство", "UploadToDevice", typeof(DiagramCommands));
        private static RoutedUICommand renameDiagram = new RoutedUICommand("Переименовать схему", "RenameDiagram", typeof(DiagramCommands));
        private static RoutedUICommand removeDiagram = new RoutedUICommand("Удалить схему", "RemoveDiagram", typeof(DiagramCommands));

        /// <summary>
        /// The FullScreen property below is declared with the base type RoutedCommand, so code
        /// reading it there gets no Text without casting back to RoutedUICommand.
        /// </summary>
        public static RoutedUICommand fullScreen = new RoutedUICommand("Полноэкранный режим", "FullScreen", typeof(DiagramCommands));
      
        /// <summary>
        /// The properties return the stored instances rather than new ones, so every reference to
        /// DiagramCommands.Group matches the same CommandBinding.
        /// </summary>
        public static RoutedUICommand Group {
            get { return group; }
        }
        public static RoutedUICommand Ungroup
        {
            get { return ungroup; }
        }

        public static RoutedUICommand BringForward
        {
            get { return bringForward; }
        }
        
        public static RoutedUICommand BringToFront
        {
            get { return bringToFront; }
        }

        public static RoutedUICommand SendBackward
        {
            get { return sendBackward; }
        }

        public static RoutedUICommand SendToBack
        {
            get { return sendToBack; }
        }

        public static RoutedUICommand AlignTop
        {
            get { return alignTop; }
        }

        public static RoutedUICommand AlignBottom
        {
            get { return alignBottom; }
        }

        public static RoutedUICommand AlignLeft
        {
            get { return alignLeft; }
        }

        public static RoutedUICommand AlignRight
        {
            get { return alignRight; }
        }
      
        /// <summary>
        /// Listed in the reverse of the field order; declaration order has no effect on which
        /// instance each returns.
        /// </summary>
        public static RoutedUICommand CentreVertically
        {
            get { return centreVertically; }
        }
      
        public static RoutedUICommand CentreHorizontally
        {
            get { return centreHorizontally; }
        }

        public static RoutedUICommand MultyCopy
        {
            get { return multyCopy; }
        }
      
        public static RoutedUICommand DistributeHorizontally
        {
            get { return distributeHorizontally; }
        }

        public static RoutedUICommand DistributeVertically
        {
            get { return distributeVertically; }
        }

        /// <summary>
        /// Each mode is a separate instance and needs its own CommandBinding to be handled.
        /// </summary>
        public static RoutedUICommand SetLineDrawingMode
        {
            get { return setLineDrawingMode; }
        }      
      
        public static RoutedUICommand SetRectangleDrawingMode
        {
            get { return setRectangleDrawingMode; }
        }

        public static RoutedUICommand SetTextBoxDrawingMode
        {
            get { return setTextBoxDrawingMode; }
        }

        public static RoutedUICommand SetSelectionMode
        {
            get { return setSelectionMode; }
        }

        /// <summary>
        /// The returned object is still the RoutedUICommand built in fullScreen.
        /// </summary>
        public static RoutedCommand FullScreen
        {
            get { return fullScreen; }
        }

        /// <summary>
        /// Returns the same object as the public startMonitoring field, so binding by field or by
        /// property is interchangeable.
        /// </summary>
        public static RoutedUICommand StartMonitoring
        {
            get { return startMonitoring; }
        }

        /// <summary>
        /// Like all commands here it is built without input gestures, so any keyboard shortcut has
        /// to be added where it is bound.
        /// </summary>
        public static RoutedUICommand UploadToDevice
        {
            get { return uploadToDevice; }
        }

        public static RoutedUICommand RemoveDiagram
        {
            get { return removeDiagram; }
        }

        public static RoutedUICommand RenameDiagram
        {
            get { return renameDiagram; }
        }

       
    }

}
