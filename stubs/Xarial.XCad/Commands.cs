// Stands in for Xarial xCAD: the command manager, enum command groups and command state (Xarial.XCad.UI.Commands, Xarial.XCad.SolidWorks.UI.Commands).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xarial.XCad.UI.Commands.Structures
{
    public class CommandState
    {
        public bool Enabled { get; set; } = true;
    }

    public class CommandActionArgs : EventArgs
    {
    }
}

namespace Xarial.XCad.UI.Commands
{
    using Xarial.XCad.UI.Commands.Structures;

    public delegate void CommandEnumClickDelegate<TCmdEnum>(TCmdEnum spec) where TCmdEnum : Enum;

    public delegate void CommandEnumStateDelegate<TCmdEnum>(TCmdEnum spec, CommandState state) where TCmdEnum : Enum;

    public interface IEnumCommandGroup<TCmdEnum> where TCmdEnum : Enum
    {
        event CommandEnumClickDelegate<TCmdEnum> CommandClick;
        event CommandEnumStateDelegate<TCmdEnum> CommandStateResolve;
    }
}

namespace Xarial.XCad.SolidWorks.UI.Commands
{
    using Xarial.XCad.UI.Commands;
    using Xarial.XCad.UI.Commands.Structures;

    public interface ISwCommandManager
    {
        IEnumCommandGroup<TCmdEnum> AddCommandGroup<TCmdEnum>() where TCmdEnum : Enum;

        bool Click(string commandName);
    }

    internal interface ISwCommandGroup
    {
        bool Contains(string commandName);
        CommandState GetState(string commandName);
        void Click(string commandName);
    }

    internal sealed class SwEnumCommandGroup<TCmdEnum> : IEnumCommandGroup<TCmdEnum>, ISwCommandGroup where TCmdEnum : Enum
    {
        public event CommandEnumClickDelegate<TCmdEnum> CommandClick;
        public event CommandEnumStateDelegate<TCmdEnum> CommandStateResolve;

        public bool Contains(string commandName) => Enum.GetNames(typeof(TCmdEnum)).Contains(commandName);

        public CommandState GetState(string commandName)
        {
            var state = new CommandState();
            CommandStateResolve?.Invoke(Parse(commandName), state);
            return state;
        }

        public void Click(string commandName) => CommandClick?.Invoke(Parse(commandName));

        private static TCmdEnum Parse(string commandName) => (TCmdEnum)Enum.Parse(typeof(TCmdEnum), commandName);
    }

    internal sealed class SwCommandManager : ISwCommandManager
    {
        private readonly List<ISwCommandGroup> m_Groups = new List<ISwCommandGroup>();

        public IEnumCommandGroup<TCmdEnum> AddCommandGroup<TCmdEnum>() where TCmdEnum : Enum
        {
            // In this stub the group is only kept in a list, while xCAD also creates the command
            // group and its buttons in the SOLIDWORKS user interface.
            var group = new SwEnumCommandGroup<TCmdEnum>();
            m_Groups.Add(group);
            return group;
        }

        public bool Click(string commandName)
        {
            var group = Find(commandName);
            if (!group.GetState(commandName).Enabled)
            {
                return false;
            }
            group.Click(commandName);
            return true;
        }

        private ISwCommandGroup Find(string commandName) => m_Groups.FirstOrDefault(g => g.Contains(commandName))
            ?? throw new KeyNotFoundException($"Command '{commandName}' is not registered");
    }
}
