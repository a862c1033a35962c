/*
 * Reads names from the NameList text resource, which is divided into sections that each start with
 * a bracketed species header.
 */
using System;
using UnityEngine;


public class NameReader : MonoBehaviour
{
    public static string NameList()
    {
        TextAsset txt = Resources.Load<TextAsset>("NameList");
        return txt.text;
    }

    public static string[] ReadNamesFromFile()
    {
        string source = NameList();
        return source.Split('\n');
    }

    public static string RandomName(string species)
    {
        try
        {
            species = species.ToUpper();
            string source = NameList();
            source = source.Substring(source.LastIndexOf("[" + species + "]"));
            // The last section runs to the end of the file.
            source = source.Substring(0, source.IndexOf("[", 1) > 0 ? source.IndexOf("[", 1) : source.Length);
            string[] lines = source.Split('\n');
            return lines[UnityEngine.Random.Range(1, lines.Length - 1)];
        }
        catch
        {
            // Any exception, such as Substring throwing when the species header is missing,
            // returns this fixed string instead.
            return "GLITCH GOD 3000 HAS ACTIVATED HIS HOLY SPELL";
        }
    }
}
