using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle text-based operations
/// </summary>

public class TextTools : MonoBehaviour
{
    /// <summary>
    /// Hidden Text components used only to measure how tall strings would be when laid out.
    /// </summary>
    public Text[] texts;

    private Dictionary<String, Text>   generators = new Dictionary<String, Text>();
    private Dictionary<String, float>  lineHeight = new Dictionary<String, float>();


    #region Unity Methods
    /// <summary>
    /// Unity awake method
    /// </summary>
    private void Awake()
    {
        foreach (Text t in texts)
        {
            // Keyed by GameObject name; a duplicate name replaces the earlier entry.
            generators[t.gameObject.name] = t;
            // Made clear and unclickable so the measuring texts never show or block input.
            t.color = Color.clear;
            t.raycastTarget = false;
        }
    }
    #endregion


    #region General methods
    /// <summary>
    /// Get the height of a specific string
    /// </summary>
    /// <param name="type">type string</param>
    /// <param name="str">String</param>
    /// <returns></returns>
    public float GetHeight(String type, String str)
    {
        if (generators.ContainsKey(type))
        {
            Text gen = generators[type];
            // Overwrites the measuring text, so the height reflects only the last string set.
            gen.text = str;
            return gen.preferredHeight;
        }
        // An unknown type gives height 0.
        return 0;
    }


    /// <summary>
    /// Get the height of a single line
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns></returns>
    public float GetLineHeight(String type)
    {
        if (lineHeight.ContainsKey(type))
        {
            return lineHeight[type];
        }

        if (generators.ContainsKey(type))
        {
            Text gen = generators[type];
            // One measurement per type is cached; later calls do not re-measure after font or size
            // changes.
            gen.text = "Line";
            lineHeight[type] = gen.preferredHeight;
            return lineHeight[type];
        }

        return 0;
    }
    #endregion

}
