/*
 * Loads a banner sprite into this object's Image at start and opens a homepage URL on click,
 * tagging both URLs with the Unix time captured in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIOtherGameBanner : MonoBehaviour, IPointerClickHandler
{
    public string UrlHomepage = "http://assets.game.example/banner/redirect.php";
    public string UrlBanner   = "http://assets.game.example/banner/banner.php";

    private int seedTime;

    void Start()
    {
        seedTime = TimeUtils.UnixTimestamp();


        var img = GetComponent<Image>();

        UnityUISprites.Instance.GetByUrlOrName(WithSeed(UrlBanner))
            .Done(sprite =>
                      {
                          // The sprite arrives through a callback, which may run after this
                          // object's Image has been destroyed.
                          if (img != null)
                          {
                              img.sprite = sprite;
                          }
                      });
    }

    private void Open()
    {
        Application.OpenURL(WithSeed(UrlHomepage));
    }

    private string WithSeed (string url)
    {
        // Appends a query string starting with "?", so the base URL must not already carry one.
        return url + "?seedts=" + seedTime;
    }

    public void OnPointerClick (PointerEventData eventData)
    {
        Open();
    }
}
