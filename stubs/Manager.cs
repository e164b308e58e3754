// Stand-in for the host program (SMath Studio): the plug-in interface, menus, profiles, terms and
// the storage of a region's attributes in the worksheet file. Worked out from what src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SMath.Controls;
using SMath.Drawing;

namespace SMath.Manager
{
    public class SessionProfile
    {
        public char DecimalSymbol = '.';
    }

    public static class GlobalProfile
    {
        public static string DecimalSymbolSystem { get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; } }
        public const string DecimalSymbolStandard = ".";
        public static bool IsAutoReCalc = true;
    }

    public interface IPluginCustomRegion : IDisposable
    {
        MenuButton[] GetMenuItems(SessionProfile sessionProfile);
        RegionBase CreateNew(SessionProfile sessionProfile);
        MenuButton[] GetContextMenuItems(MenuContext context);
        string TagName { get; }
        DragAndDropFileType[] DragAndDropFileTypes { get; }
        string[] SupportedClipboardFormats { get; }
        void Initialize();
        Type RegionType { get; }
    }

    public enum MenuButtonBehavior { Default, NotSaved }

    public class MenuButton
    {
        public string Text;
        public Action<MenuButtonArgs> Callback;
        public MenuButtonBehavior Behavior;
        public BitmapImage Icon;
        public List<MenuButton> Children = new List<MenuButton>();

        public MenuButton(string text) { Text = text; }
        public MenuButton(string text, Action<MenuButtonArgs> callback) { Text = text; Callback = callback; }

        public void AppendChild(MenuButton child) { Children.Add(child); }
    }

    public class MenuButtonArgs
    {
        public SessionProfile SessionProfile;
        public RegionBase CurrentRegion { get; set; }
    }

    public class MenuContext { }
    public class DragAndDropFileType { }
    public class FileParsingContext { }

    public interface IClipboardManager
    {
        object GetData(string format);
    }

    public enum TermType { Operand, Operator, Function, Bracket }

    public class Term
    {
        public string Text;
        public TermType Type;
        public int ArgsCount;

        public Term(string text, TermType type, int argsCount) { Text = text; Type = type; ArgsCount = argsCount; }

        public override string ToString() { return Text; }
    }

    public static class Functions
    {
        public const string Mat = "mat";
        public const string Sys = "sys";
    }

    public enum Errors { Unknown, SyntaxError, VariableNotDefined, ArgumentMustBeNumber }

    public class MathException : Exception
    {
        public Errors Error;

        public MathException(Errors error) : base(error.ToString()) { Error = error; }
    }

    /// <summary>The attributes of a region's element in the worksheet file.</summary>
    public class StorageProperties
    {
        private readonly XmlElement element;

        public StorageProperties(XmlElement element) { this.element = element; }

        public bool ContainsKey(string key) { return element.HasAttribute(key); }
        public string GetString(string key) { return element.GetAttribute(key); }
        public int GetInt32(string key) { return int.Parse(GetString(key), CultureInfo.InvariantCulture); }
        public int GetInt32(string key, int defaultValue) { return ContainsKey(key) ? GetInt32(key) : defaultValue; }
        public bool GetBoolean(string key, bool defaultValue) { return ContainsKey(key) ? bool.Parse(GetString(key)) : defaultValue; }
        public void SetString(string key, string value) { element.SetAttribute(key, value ?? ""); }
        public void SetBoolean(string key, bool value) { SetString(key, value ? "true" : "false"); }
    }

    public class StorageReader
    {
        public readonly StorageProperties Properties;

        public StorageReader(XmlElement element) { Properties = new StorageProperties(element); }
    }

    public class StorageWriter
    {
        public readonly StorageProperties Properties;

        public StorageWriter(XmlElement element) { Properties = new StorageProperties(element); }
    }
}
