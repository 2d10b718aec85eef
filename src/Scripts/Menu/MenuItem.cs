using UnityEngine;
using UnityEngine.UI;

// Položka kruhového menu (hlavní menu i podmenu)
public class MenuItem
{
    public string name;
    public string data;
    public GameObject itemObject;
    public RawImage icon;
    public RawImage background;

    // Nastaví texturu stavu (Default / Select / Clicked) na pozadí položky
    public void SetState(Texture2D stateTexture)
    {
        // A null texture is ignored, so the item keeps its current state texture.
        if (background != null && stateTexture != null)
            background.texture = stateTexture;
    }

    // Drží položku vzpřímenou, i když se kontejner otáčí
    public void UpdateOrientation(Quaternion containerRotation)
    {
        // The inverse cancels the container's turn: with the container at 30°, the item gets -30°
        // locally, so it shows 0° overall.
        if (itemObject != null)
            itemObject.transform.localRotation = Quaternion.Inverse(containerRotation);
    }
}
