// Stands in for Xarial xCAD: the SOLIDWORKS add-in base class SwAddInEx and its application (Xarial.XCad.SolidWorks).
using SolidWorks.Interop.sldworks;
using System.Reflection;
using Xarial.XCad.Base.Attributes;
using Xarial.XCad.SolidWorks.Documents;
using Xarial.XCad.SolidWorks.UI;
using Xarial.XCad.SolidWorks.UI.Commands;

namespace Xarial.XCad.SolidWorks
{
    public abstract class SwAddInEx
    {
        public ISwApplication Application { get; private set; }

        public ISwCommandManager CommandManager { get; private set; }

        protected string Title => GetType().GetCustomAttribute<TitleAttribute>()?.Title ?? GetType().Name;

        public virtual void OnConnect()
        {
        }

        public virtual void OnDisconnect()
        {
        }

        public bool ConnectToSW(object ThisSW, int cookie)
        {
            // The cookie argument is ignored in this stub, unlike xCAD, which hands it to
            // SOLIDWORKS to set up the add-in's commands.
            Application = new SwApplication((ISldWorks)ThisSW);
            CommandManager = new SwCommandManager();
            OnConnect();
            return true;
        }

        public bool DisconnectFromSW()
        {
            OnDisconnect();
            CommandManager = null;
            Application = null;
            return true;
        }

        public ISwTaskPane<TControl> CreateTaskPane<TControl>() => new SwTaskPane<TControl>();
    }

    public interface ISwApplication
    {
        ISldWorks Sw { get; }
        ISwDocumentCollection Documents { get; }
        ISwVersion Version { get; }
    }

    public interface ISwVersion
    {
        int Major { get; }
        string DisplayName { get; }
    }

    internal sealed class SwApplication : ISwApplication
    {
        public SwApplication(ISldWorks sw)
        {
            Sw = sw;
            Documents = new SwDocumentCollection(sw);
        }

        public ISldWorks Sw { get; }

        public ISwDocumentCollection Documents { get; }

        public ISwVersion Version => new SwVersion(int.Parse(Sw.RevisionNumber().Split('.')[0]));
    }

    internal sealed class SwVersion : ISwVersion
    {
        public SwVersion(int major)
        {
            Major = major;
        }

        public int Major { get; }

        public string DisplayName => $"SOLIDWORKS {Major + 1992}";
    }
}
