/*
 * Event data with settable properties for a moving print element and a cell position, neither set
 * by the constructor.
 */
using System.Windows;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Data.Events
{
    public class CellPageChangedEventArgs
    {
        public CellPageChangedEventArgs()
        {
        }

        public PrintElementViewModel MovingPrintElement { get; set; }

        public Point CellPosition { get; set; }
    }
}
