// Stand-in for the maker's shared UI library (SimplesNet.GridUISettings), which can't be had here:
// only the members this library calls, written for this project from its callers. The values are
// kept under HKEY_CURRENT_USER\Software\<registry path>\<name>.
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace SimplesNet.GridUISettings
{
    /// <summary>
    /// Colours of one kind of grid cell, as ARGB values.
    /// </summary>
    public class ColumnSettings
    {
        public int Background { get; set; }

        public int Foreground { get; set; }
    }

    /// <summary>
    /// Fonts and per-column colours of a grid. The grid reads the values as they are; Apply tells
    /// it they changed, Revert brings back the saved ones and ApplyAndSave keeps them for the next
    /// start.
    /// </summary>
    public class GridSettingsRegistry : Notify
    {
        private readonly string m_key;
        private readonly Dictionary<string, ColumnSettings> m_columns = new Dictionary<string, ColumnSettings>();
        private readonly Dictionary<string, object> m_defaults = new Dictionary<string, object>();
        private readonly Dictionary<string, object> m_saved = new Dictionary<string, object>();

        public GridSettingsRegistry(string _registry_path, string _name
            , string _font_name_header, int _font_size_header, bool _font_bold_header
            , string _font_name_data, int _font_size_data, bool _font_bold_data)
        {
            m_key = @"Software\" + _registry_path + @"\" + _name;
            FontNameHeader = _font_name_header;
            FontSizeHeader = _font_size_header;
            FontBoldHeader = _font_bold_header;
            FontNameData = _font_name_data;
            FontSizeData = _font_size_data;
            FontBoldData = _font_bold_data;
            Capture(m_defaults);
            Load();
            Capture(m_saved);
        }

        public string FontNameHeader { get; set; }

        public int FontSizeHeader { get; set; }

        public bool FontBoldHeader { get; set; }

        public string FontNameData { get; set; }

        public int FontSizeData { get; set; }

        public bool FontBoldData { get; set; }

        public ColumnSettings this[string _column]
        {
            get { return m_columns[_column]; }
        }

        /// <summary>
        /// Adds a column with its default colours, then takes the saved ones where there are any.
        /// </summary>
        public void AddColumnSettings(string _column, Color _background, Color _foreground)
        {
            m_columns[_column] = new ColumnSettings { Background = _background.ToArgb(), Foreground = _foreground.ToArgb() };
            m_defaults[_column + ".Background"] = _background.ToArgb();
            m_defaults[_column + ".Foreground"] = _foreground.ToArgb();
            Load();
            Capture(m_saved);
        }

        public void Apply(bool _is_on_fire_change)
        {
            if (_is_on_fire_change)
                OnPropertyChanged(null);
        }

        public void ApplyAndSave(bool _is_on_fire_change)
        {
            Capture(m_saved);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(m_key))
            {
                foreach (KeyValuePair<string, object> value in m_saved)
                    key.SetValue(value.Key, value.Value is bool ? ((bool)value.Value ? 1 : 0) : value.Value);
            }
            Apply(_is_on_fire_change);
        }

        public void Revert(bool _is_on_fire_change, bool _with_columns)
        {
            Restore(m_saved, _with_columns);
            Apply(_is_on_fire_change);
        }

        public void InitToDefault(bool _is_on_fire_change, bool _with_columns)
        {
            Restore(m_defaults, _with_columns);
            Apply(_is_on_fire_change);
        }

        private void Capture(Dictionary<string, object> _values)
        {
            _values["FontNameHeader"] = FontNameHeader;
            _values["FontSizeHeader"] = FontSizeHeader;
            _values["FontBoldHeader"] = FontBoldHeader;
            _values["FontNameData"] = FontNameData;
            _values["FontSizeData"] = FontSizeData;
            _values["FontBoldData"] = FontBoldData;
            foreach (KeyValuePair<string, ColumnSettings> column in m_columns)
            {
                _values[column.Key + ".Background"] = column.Value.Background;
                _values[column.Key + ".Foreground"] = column.Value.Foreground;
            }
        }

        private void Restore(Dictionary<string, object> _values, bool _with_columns)
        {
            FontNameHeader = (string)_values["FontNameHeader"];
            FontSizeHeader = (int)_values["FontSizeHeader"];
            FontBoldHeader = (bool)_values["FontBoldHeader"];
            FontNameData = (string)_values["FontNameData"];
            FontSizeData = (int)_values["FontSizeData"];
            FontBoldData = (bool)_values["FontBoldData"];
            if (!_with_columns)
                return;
            foreach (KeyValuePair<string, ColumnSettings> column in m_columns)
            {
                column.Value.Background = (int)_values[column.Key + ".Background"];
                column.Value.Foreground = (int)_values[column.Key + ".Foreground"];
            }
        }

        /// <summary>
        /// Takes the values saved by ApplyAndSave; the others keep what they are.
        /// </summary>
        private void Load()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_key))
            {
                if (key == null)
                    return;
                Dictionary<string, object> values = new Dictionary<string, object>();
                Capture(values);
                foreach (string name in new List<string>(values.Keys))
                {
                    object stored = key.GetValue(name);
                    if (stored != null)
                        values[name] = values[name] is bool ? (object)((int)stored != 0) : stored;
                }
                Restore(values, true);
            }
        }
    }
}
