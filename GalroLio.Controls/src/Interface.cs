/*
 * Declares the contracts through which the controls work with a host application's documents and
 * report progress on long tasks. IHostApplication covers opening, inserting, activating and
 * closing documents, and writing parameters or properties to the active one. IProgressExtend adds
 * cancellation, a total, a working flag and show/close to a progress sink.
 */
using GalroLio.Client.Models;
using Serilog;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
namespace GalroLio.Controls
{
    public interface IHostApplication
    {
        void SetParent(Window window);
        void Open(string filePathName, string saveAsFile = null);
        string RenameConflict(string filePathName, string saveAsFile, string suffix, out IDictionary<string, string> newNames);
        void Insert(string filePathName);
        string GetModelDirectory();
        string GetActiveDoc();
        void UpdateActiveDocParameter(SwTemplateModelDataItem templateModelDataItem, ParameterContext parameterContext, ILogger logger = default, IProgressExtend progressExtend = default, CancellationToken cancellationToken = default, bool isTest = false);
        void DropFileTo(string fileName);
        void CloseActiveAssembly();
        void Activate(string fileName);
        void CloseDoc(string fileName);
        void WritePropertiesToActiveDoc(IReadOnlyDictionary<string, string> dictionary);
        bool CheckVersion(out string msg);
    }

    /// <summary>
    /// Each report pairs a numeric progress value with a message, so one Report call updates both.
    /// </summary>
    public interface IProgressExtend : System.IProgress<(double progress, string message)>
    {
        bool IsCancel { get; }
        double Total { get; set; }
        bool IsWorking { get; set; }
        void Close();
        void Show();
    }
}
