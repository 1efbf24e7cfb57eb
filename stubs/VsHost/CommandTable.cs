/*
 * Part of the stand-in for Visual Studio (the host program), doing only the host's part: the
 * package's command table. Visual Studio compiles the .vsct with a Windows-only tool; the host
 * reads its XML instead: the symbols, the groups and the buttons with their parents, priorities
 * and texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace VsHost
{
    public sealed class CommandTable
    {
        /// <summary>A button of the table: its command and text.</summary>
        public sealed class Button
        {
            public CommandID Command;
            public string Text;
            public int Priority;
        }

        /// <summary>The shell's own menu groups the host offers, by their names in the shell's headers.</summary>
        public static readonly string[][] ShellGroups =
        {
            new[] { "guidSHLMainMenu", "IDG_VS_WNDO_OTRWNDWS1", "View", "Other Windows" },
            new[] { "guidSHLMainMenu", "IDG_VS_TOOLS_EXT_TOOLS", "Tools" },
        };

        private readonly XNamespace ns;
        private readonly XElement root;

        public CommandTable(string path)
        {
            root = XDocument.Load(path).Root;
            ns = root.Name.Namespace;
        }

        /// <summary>The buttons placed directly in a group, named as in the table, by priority.</summary>
        public List<Button> ButtonsIn(string guidName, string idName)
        {
            return Children("Buttons", "Button")
                .Where(b => IsParent(b, guidName, idName))
                .Select(b => new Button
                {
                    Command = new CommandID(GuidOf((string)b.Attribute("guid")), IdOf((string)b.Attribute("guid"), (string)b.Attribute("id"))),
                    Text = (string)b.Descendants(ns + "ButtonText").FirstOrDefault() ?? (string)b.Attribute("id"),
                    Priority = Number((string)b.Attribute("priority")),
                })
                .OrderBy(b => b.Priority).ToList();
        }

        /// <summary>The groups of a toolbar (or menu), by priority, each with its buttons.</summary>
        public List<List<Button>> Toolbar(CommandID toolbar)
        {
            List<List<Button>> groups = new List<List<Button>>();
            XElement guidSymbol = Children("Symbols", "GuidSymbol").FirstOrDefault(s => Guid.Parse((string)s.Attribute("value")) == toolbar.Guid);
            XElement idSymbol = guidSymbol == null ? null : guidSymbol.Elements(ns + "IDSymbol").FirstOrDefault(s => Number((string)s.Attribute("value")) == toolbar.ID);
            if (idSymbol != null)
            {
                string guidName = (string)guidSymbol.Attribute("name");
                string idName = (string)idSymbol.Attribute("name");
                foreach (XElement g in Children("Groups", "Group").Where(g => IsParent(g, guidName, idName)).OrderBy(g => Number((string)g.Attribute("priority"))))
                {
                    groups.Add(ButtonsIn((string)g.Attribute("guid"), (string)g.Attribute("id")));
                }
            }
            return groups;
        }

        private IEnumerable<XElement> Children(string section, string name)
        {
            return root.Descendants(ns + section).Elements(ns + name);
        }

        private bool IsParent(XElement e, string guidName, string idName)
        {
            XElement parent = e.Element(ns + "Parent");
            return parent != null && (string)parent.Attribute("guid") == guidName && (string)parent.Attribute("id") == idName;
        }

        private Guid GuidOf(string guidName)
        {
            return Guid.Parse((string)Children("Symbols", "GuidSymbol").First(s => (string)s.Attribute("name") == guidName).Attribute("value"));
        }

        private int IdOf(string guidName, string idName)
        {
            XElement guidSymbol = Children("Symbols", "GuidSymbol").First(s => (string)s.Attribute("name") == guidName);
            return Number((string)guidSymbol.Elements(ns + "IDSymbol").First(s => (string)s.Attribute("name") == idName).Attribute("value"));
        }

        private static int Number(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber) : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
