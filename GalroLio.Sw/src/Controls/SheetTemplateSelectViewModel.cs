/*
 * Backs the sheet picker: it keeps a list copied from the given sheets and exposes the choice as
 * an observable property that the window binds to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalroLio.Client.Models;
using System.Collections.Generic;
using System.Linq;

namespace GalroLio.Sw.Controls
{
    public sealed partial class SheetTemplateSelectViewModel : ObservableObject
    {
        public SheetTemplateSelectViewModel(IEnumerable<Sheet> sheets)
        {
            Sheets = sheets.ToList();
            // Preselects the first sheet. With empty input the selection stays null, and the
            // window's OK button then does nothing.
            _selectedSheet = Sheets.FirstOrDefault();
        }

        public List<Sheet> Sheets { get; }

        [ObservableProperty]
        private Sheet _selectedSheet;
    }
}
