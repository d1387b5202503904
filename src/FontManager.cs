/*
 * Exposes the most recently awakened instance through a static property, so other code can reach
 * its font.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;


public class FontManager : MonoBehaviour
{
    public static FontManager intstance { get; private set; }
    public Font font;
    void Awake()
    {
        intstance = this;
    }

    
}
