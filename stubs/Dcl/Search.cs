// Stand-in for the controller data layer: symbol search settings, positions and text lists.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>What a symbol search looks for and from where.</summary>
    public struct SearchPropertiesLimited
    {
        public SymbolSearchMethod Method;
        public SymbolType Types;
        public SymbolSearchOutput Output;
        public uint Line;
        public uint Column;
        public int StackFrame;
        public bool Recursive;
        public bool OnlyUsed;
        public bool AliasEqualToBase;
        public bool EqualInReferenceContext;
        public bool ReadOnly;
        public bool ReadWrite;
        public bool LoopVariable;
        public bool Builtin;
        public bool Installed;
        public bool LocalVisibility;
        public bool GlobalVisibility;

        public static void ResetSearchProperties(out SearchPropertiesLimited props)
        {
            props = new SearchPropertiesLimited();
            props.Method = SymbolSearchMethod.Recursive;
            props.Types = (SymbolType)~0;
            props.Output = SymbolSearchOutput.All;
            props.Recursive = false;
            props.ReadOnly = true;
            props.ReadWrite = true;
            props.LoopVariable = true;
            props.Builtin = true;
            props.Installed = true;
            props.LocalVisibility = true;
            props.GlobalVisibility = true;
        }
    }

    /// <summary>A span of module text: rows and 1-based columns, EndColumn inclusive.</summary>
    public class TextPos
    {
        public TextPos()
        {
        }

        public TextPos(int startRow, int startColumn, int endRow, int endColumn)
            : this(null, startRow, startColumn, endRow, endColumn)
        {
        }

        public TextPos(ModuleInfo moduleInfo, int startRow, int startColumn, int endRow, int endColumn)
        {
            ModuleInfo = moduleInfo;
            StartRow = startRow;
            StartColumn = startColumn;
            EndRow = endRow;
            EndColumn = endColumn;
        }

        public static TextPos Empty
        {
            get { return new TextPos(); }
        }

        public ModuleInfo ModuleInfo { get; set; }
        public int StartRow { get; set; }
        public int StartColumn { get; set; }
        public int EndRow { get; set; }
        public int EndColumn { get; set; }

        public override string ToString()
        {
            return string.Format("({0},{1})-({2},{3})", StartRow, StartColumn, EndRow, EndColumn);
        }
    }

    public class TextItem
    {
        public TextItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class TextCollection
    {
        private readonly List<TextItem> _items = new List<TextItem>();

        public int Count
        {
            get { return _items.Count; }
        }

        public TextItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(TextItem item)
        {
            _items.Add(item);
        }
    }
}
