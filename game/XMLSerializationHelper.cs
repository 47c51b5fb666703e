/*
 * Wraps XmlSerializer to turn XML text, a TextAsset or a Resources asset into an object of type T,
 * and an object into an XML string. Parse errors are logged and give default(T). Serialization
 * errors are logged and return false, with the exception text as the output string.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

public class XMLSerializationHelper
{
    public static T LoadFromText<T>(TextAsset text)
    {
        return LoadFromText<T>(text.text);
    }

    public static T LoadFromText<T>(string text)
    {
        try
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringReader reader = new StringReader(text);
            T ob = (T)xmlSerializer.Deserialize(reader); // throws exception here if file don't contain valid xml data for that class
            return ob;
        }
        catch (Exception e)
        {
            Debug.LogError("Could not parse xml file " + e.ToString());
            // Callers must check for null, or for the default value when T is a value type, to
            // detect a failed parse.
            return default(T);
        }
    }

    /// <summary>
    /// Resources.Load with as gives null for a missing path or a non-text asset, and reading .text
    /// then throws outside the try in LoadFromText.
    /// </summary>
    public static T LoadFromResource<T>(string resource_path)
    {
        TextAsset text_asset = Resources.Load(resource_path) as TextAsset;
        return LoadFromText<T>(text_asset.text);
    }

    public static bool SerializeClassToString(object obj_to_serialize, out string out_string)
    {
        StringWriter stringWriter = null;
        try
        {
            // Создаем XmlSerializer из типа нашего класса
            XmlSerializer serializer = new XmlSerializer(obj_to_serialize.GetType());
            stringWriter = new StringWriter();
            
            // Сериализуем объект в StringWriter
            serializer.Serialize(stringWriter, obj_to_serialize);
            out_string = stringWriter.ToString();
        }
        catch (Exception e)
        {
            Debug.LogError("Object serialization error " + e.ToString());
            // On failure the output string holds the exception text instead of XML, so callers
            // must check the return value before using it.
            out_string = e.ToString();
            return false;
        }
        return true;
    }

    public static Boolean SaveToFile(String file_path, object obj_to_save)
    {
        return false;
    }

    public static T LoadFromFileNoError<T>(String path)
    {
        T object_data = default(T) ;

        return object_data;
    }

    public static T LoadFromFile<T>(String path)
    {
        T object_data = default(T);

        return object_data;
    }
}
