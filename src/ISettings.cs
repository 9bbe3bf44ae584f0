using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Setting interface is a public interface for pump through AAF process.
    /// Generic reading and writing system settings in XML-files. Management of settings backup and restores.
    /// </summary>
    public interface ISettings:IPublicInterface
    {
        /// <summary>
        /// Expands a symbolic path into a fully qualified path.
        /// </summary>
        /// <param name="symbolicPath"> Symbolic system tag replaces with a complete path </param>
        /// <returns> Returns complete path defined by symbolic path, %APPDATA% will be returned as C:\Users\UserName\AppData\Roaming </returns>
        string ExpandSymbolicPath(string symbolicPath);
        
        /// <summary>
        /// Make a backup file of a setting. setting class and tag class and sub-collections of tag class are saved.
        /// </summary>
        /// <param name="tagPath"> path to the setting, MyDocuments/Braveren/Settings.xml </param>
        /// <param name="backupPath"> path to were the backup should be saved </param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        bool BackupSetting(string tagPath, string backupPath, string moduleName);

        /// <summary>
        /// Make a backup file of a setting. setting class and tag class and sub-collections of tag class are saved.
        /// </summary>
        /// <param name="tagPath"> path to the backup </param>
        /// <param name="tagName"> tag name that should be backup up </param>
        /// <param name="backupPath"> path to were the tag should be saved </param>
        /// <param name="moduleName"> Settings in a specified module</param>
        /// <returns></returns>
        bool BackupSetting(string tagPath, string tagName, string backupPath, string moduleName);
        
        /// <summary>
        /// Restores a setting from a backup file.
        /// </summary>
        /// <param name="tagPath"> path to the setting, MyDocuments/Braveren/Settings.xml </param>
        /// <param name="restoreFilePath"> path to the file that should be restored </param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        bool RestoreSetting(string tagPath, string restoreFilePath, string moduleName);

        /// <summary>
        /// Restores a tag of a setting from a backup file.
        /// </summary>
        /// <param name="tagPath"> path to the restore file </param>
        /// <param name="tagName"> tag name that should be restored </param>
        /// <param name="restoreFilePath"> restoring this file over to the location </param>
        /// <param name="moduleName"> Settings in a specified module</param>
        /// <returns></returns>
        bool RestoreSetting(string tagPath, string tagName, string restoreFilePath, string moduleName);

        /// <summary>
        /// Writes a string value to a settings file.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> Write a null value to delete setting </param>
        /// <returns></returns>
        bool WriteSettingString(string tagPath, string tagName, string value);

        /// <summary>
        /// Writes a string value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> Write a null value to delete setting </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers);

        /// <summary>
        /// Writes a string value to a settings file for special module with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> Write a null value to delete setting </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers, string moduleName);

        /// <summary>
        /// Writes a double value to a settings file.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <returns></returns>
        bool WriteSettingDouble(string tagPath, string tagName, Double value);

        /// <summary>
        /// Writes a double value to a settings file with all user rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingDouble(string tagPath, string tagName, Double value, bool bAllUsers);

        /// <summary>
        /// Writes a double value to a settings file with all user rights and with a given module name.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingDouble(string tagPath, string tagName, Double value, bool bAllUsers, string moduleName);

        /// <summary>
        /// Writes a bool value to a settings file.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <returns></returns>
        bool WriteSettingBool(string tagPath, string tagName, bool value);

        /// <summary>
        /// Writes a bool value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers);

        /// <summary>
        /// Writes a bool value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers, string moduleName);

        /// <summary>
        /// Writes a int value to a settings file.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <returns></returns>
        bool WriteSettingInt(string tagPath, string tagName, int value);

        /// <summary>
        /// Writes a int value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers);

        /// <summary>
        /// Writes a int value to a settings file with all user rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers, string moduleName);

        /// <summary>
        /// Writes an uint value to a settings file.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <returns></returns>
        bool WriteSettingUInt(string tagPath, string tagName, uint value);

        /// <summary>
        /// Writes an uint value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers);

        /// <summary>
        /// Writes an uint value to a settings file with all users rights.
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="value"> value to write </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers, string moduleName);

        /// <summary>
        /// Writes a binary value to a settings file.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="data"> Write a null value to delete setting </param>
        /// <returns></returns>
        bool WriteSettingBin(string tagPath, string tagName, byte[] data);

        /// <summary>
        /// Writes a binary value to a settings file with all users rights.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="data"> Write a null value to delete setting </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <returns></returns>
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers);

        /// <summary>
        /// Writes a binary value to a settings file with all users rights and with a given module name.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <param name="tagPath"> path to the setting </param>
        /// <param name="tagName"> name of the tag </param>
        /// <param name="data"> Write a null value to delete setting </param>
        /// <param name="bAllUsers"> bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers, string moduleName);

        /// <summary>
        /// Serializes a serializable object and writing it to a settings file.
        /// </summary>
        /// <param name="tagPath">path to the setting</param>
        /// <param name="tagName">name of the tag</param>
        /// <param name="obj">serializable object</param>
        bool WriteObjectBin(string tagPath, string tagName, object obj);

        /// <summary>
        /// Serializes a serializable object and writing it to a settings file with all user rights.
        /// </summary>
        /// <param name="tagPath">path to the setting</param>
        /// <param name="tagName">name of the tag</param>
        /// <param name="obj">serializable object</param>
        /// <param name="bAllUsers">bool that sets the access rights to all Users, all others keeps only owner rights </param>
        bool WriteObjectBin(string tagPath, string tagName, object obj,bool bAllUsers);

        /// <summary>
        /// Serializes a serializable object and writing it to a settings file with all user rights and with a given module name.
        /// </summary>
        /// <param name="tagPath">path to the setting</param>
        /// <param name="tagName">name of the tag</param>
        /// <param name="obj">serializable object</param>
        /// <param name="bAllUsers">bool that sets the access rights to all Users, all others keeps only owner rights </param>
        /// <param name="moduleName">Settings in a specified module</param>
        bool WriteObjectBin(string tagPath, string tagName, object obj, bool bAllUsers, string moduleName);

        /// <summary>
        /// Reads a string value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        string ReadSettingString(string tagPath, string tagName, string defaultValue);

        /// <summary>
        /// Reads a string value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName);

        /// <summary>
        /// Reads a string value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        string ReadSettingString(string tagPath, string tagName, string defaultValue, uint uVer);

        /// <summary>
        /// Reads a string value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName, uint uVer);

        /// <summary>
        /// Reads a double value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue);

        /// <summary>
        /// Reads a double value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName);

        /// <summary>
        /// Reads a double value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, uint uVer);

        /// <summary>
        /// Reads a double value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName, uint uVer);

        /// <summary>
        /// Reads a bool value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue);

        /// <summary>
        /// Reads a bool value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName);

        /// <summary>
        /// Reads a bool value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, uint uVer);

        /// <summary>
        /// Reads a bool value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName, uint uVer);

        /// <summary>
        /// Reads a int value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        int ReadSettingInt(string tagPath, string tagName, int defaultValue);

        /// <summary>
        /// Reads a int value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName);

        /// <summary>
        /// Reads a int value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, uint uVer);

        /// <summary>
        /// Reads a int value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName, uint uVer);

        /// <summary>
        /// Reads a uint value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue);

        /// <summary>
        /// Reads a uint value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName);

        /// <summary>
        /// Reads a uint value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, uint uVer);

        /// <summary>
        /// Reads a uint value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultValue"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName, uint uVer);

        /// <summary>
        /// Reads a binary value from a settings file
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultData"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData);

        /// <summary>
        /// Reads a binary value from a settings file for a specified module
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultData"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName);

        /// <summary>
        /// Reads a binary value from a settings file for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultData"> fallback value when the setting cannot be read</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, uint uVer);

        /// <summary>
        /// Reads a binary value from a settings file for a specified module for a file version
        /// </summary>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultData"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer"> File version</param>
        /// <returns></returns>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName, uint uVer);

        /// <summary>
        /// This function reads a serialized object from a binary stream from a settings file.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <typeparam name="TSerializedObject">Type of the serializable object</typeparam>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultObj"> fallback value when the setting cannot be read</param>
        /// <returns></returns>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj) where TSerializedObject : class;

        /// <summary>
        /// This function reads a serialized object from a binary stream from a settings file for a specified module.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <typeparam name="TSerializedObject">Type of the serializable object</typeparam>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultObj"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <returns></returns>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName) where TSerializedObject : class;

        /// <summary>
        /// This function reads a serialized object from a binary stream from a settings file for a file version.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <typeparam name="TSerializedObject">Type of the serializable object</typeparam>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultObj"> fallback value when the setting cannot be read</param>
        /// <param name="uVer">File version</param>
        /// <returns></returns>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, uint uVer) where TSerializedObject : class;

        /// <summary>
        /// This function reads a serialized object from a binary stream from a settings file.
        ///
        /// Hint: The size of the settings stream shouldn't exceed 8KB!
        /// </summary>
        /// <typeparam name="TSerializedObject">Type of the serializable object</typeparam>
        /// <param name="tagPath">Path to the setting</param>
        /// <param name="tagName">name of the setting</param>
        /// <param name="defaultObj"> fallback value when the setting cannot be read</param>
        /// <param name="moduleName">Settings in a specified module</param>
        /// <param name="uVer">File version</param>
        /// <returns></returns>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName, uint uVer) where TSerializedObject : class;
    }
}
