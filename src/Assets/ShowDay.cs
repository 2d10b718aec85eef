using UnityEngine;
using TMPro;
using System;
using System.Globalization;

public class ShowDay : MonoBehaviour
{
    public TMP_Text dateText;

    void Start()
    {
        if (dateText == null) dateText = GetComponent<TMP_Text>(); // Přiřazený v Inspectoru má přednost
        // Získání aktuálního data
        DateTime today = DateTime.Now;

        // Nastavení české lokalizace
        CultureInfo czechCulture = new CultureInfo("cs-CZ");
        // cs-CZ day names are lowercase, which is why the next line uppercases the first letter.
        // "dddd" never yields an empty string.
        string dayOfWeek = today.ToString("dddd", czechCulture);
        dayOfWeek = char.ToUpper(dayOfWeek[0]) + dayOfWeek.Substring(1);
        // "d.M.yyyy" gives no leading zero for a single-digit day or month.
        string formattedDate = today.ToString("d.M.yyyy", czechCulture);

        string displayText = $"{dayOfWeek}\n{formattedDate}";

        // Zobrazení datumu na obrazovce (UI TextMeshPro komponenta)
        if (dateText != null)
        {
            dateText.text = displayText;
        }
        else
        {
            Debug.LogWarning("TextMeshPro komponenta není přiřazena.");
        }
    }
}
