/*
 * Fades an Image back and forth between two colours, resetting the interpolation timer each time
 * the target colour is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeColor : MonoBehaviour
{

    public Color color1 = new Color(0,0,0,1);
    public Color color2 = new Color(1,1,1,1);


    /// <summary>
    /// Colour the current fade starts from; it begins as the default transparent black, so unless
    /// color1 equals that, the first fade runs toward color1.
    /// </summary>
    Color currentColour;
    float t;

    Image component;

    void Start()
    {
        component = GetComponent<Image>();
        component.color = color1;
    }


    void Update()
    {
        // Color.Lerp clamps t to 1, so once about a second has accumulated the colour equals the
        // target exactly and the direction flips.
        t += Time.deltaTime;

        if (currentColour == color1)
        {
            component.color = Color.Lerp(currentColour, color2, t);

            if (component.color == color2)
            {
                currentColour = color2;
                t = 0;
            }
        }
        else
        {
            component.color = Color.Lerp(currentColour, color1, t);

            if (component.color == color1)
            {
                currentColour = color1;
                t = 0;
            }
        }
    }
}
