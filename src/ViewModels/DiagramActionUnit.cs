/*
 * Pairs a DiagramActionType with two lists of XML model elements, Old and New; the constructor
 * leaves both lists null.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    public class DiagramActionUnit
    {
        public DiagramActionType Type { get; set; }

        // Ноль или более элементов xml-модели
        public List<XElement> Old { get; set; }
        public List<XElement> New { get; set; }

        public DiagramActionUnit()
        {
        }
    }
}
