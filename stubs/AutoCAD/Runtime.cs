// Stand-in for the AutoCAD .NET API, Autodesk.AutoCAD.Runtime and ApplicationServices.Core: the command attribute the acad stand-in looks for, and the alert box (written to the console).
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static void ShowAlertDialog(string message) => Console.Error.WriteLine("[AutoCAD] " + message);
    }
}
