/*
 * Offers one dropdown of screen sizes and one of refresh rates for the current size, both built
 * from Screen.resolutions. Each distinct width and height becomes one option holding every rate
 * listed for that size. Choosing a size applies it, keeping the current rate if that size offers
 * it and otherwise using its first rate, then rebuilds the rate list. Choosing a rate reapplies
 * the current size at that rate, and the full screen mode is kept in both cases.
 */
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;

public class ResolutionDropdowns : MonoBehaviour
{
    public TMP_Dropdown AspectDropdown;
    public TMP_Dropdown RefreshRate;

    private List<ResolutionOption> _options;

    void OnEnable()
    {
        _options = new List<ResolutionOption>();

        foreach (Resolution res in Screen.resolutions)
        {
            // Only the first resolution of each size creates an option, so sizes keep the order in
            // which they first appear.
            if (_options.Exists(x => x.AspectEquals(res)))
            {
                continue;
            }

            _options.Add(new ResolutionOption(res));
        }

        AspectDropdown.onValueChanged.RemoveListener(OnAspectChanged);
        AspectDropdown.onValueChanged.AddListener(OnAspectChanged);

        RefreshRate.onValueChanged.RemoveListener(OnRefreshRateChanged);
        RefreshRate.onValueChanged.AddListener(OnRefreshRateChanged);

        UpdateAspectOptions();
        UpdateRefreshRateOptions();
    }

    private void UpdateAspectOptions()
    {
        AspectDropdown.ClearOptions();
        AspectDropdown.AddOptions(
            _options.Select(x => $"{x.Width}x{x.Height}").ToList()
        );

        // If the current size is not in the list, FindIndex gives -1.
        AspectDropdown.SetValueWithoutNotify(
            _options.FindIndex(x => x.AspectEquals(Screen.currentResolution))
        );
    }

    private void UpdateRefreshRateOptions()
    {
        // If the current size is missing from the list, a temporary option is built from it,
        // taking its rates from the Screen.resolutions entries of that size.
        ResolutionOption option = _options.Exists(x => x.AspectEquals(Screen.currentResolution))
            ? _options.First(x => x.AspectEquals(Screen.currentResolution))
            : new ResolutionOption(Screen.currentResolution);

        RefreshRate.ClearOptions();
        RefreshRate.AddOptions(
            option.RefreshRates.Select(x => $"{x.value} hz").ToList()
        );

        // Rates are matched by numeric value, so the current rate is found even though it comes
        // from a different resolution entry.
        RefreshRate.SetValueWithoutNotify(
            System.Array.FindIndex(option.RefreshRates, x => x.value == Screen.currentResolution.refreshRateRatio.value)
        );
    }

    private void OnAspectChanged(int index)
    {
        ResolutionOption option = _options[index];

        // A size switch keeps the current rate when it is available; for example, moving from 60
        // Hz to a size listing 60 and 144 keeps 60.
        RefreshRate rate = System.Array.Exists(option.RefreshRates, x => x.value == Screen.currentResolution.refreshRateRatio.value)
            ? Screen.currentResolution.refreshRateRatio
            : option.RefreshRates[0];

        Screen.SetResolution(option.Width, option.Height, Screen.fullScreenMode, rate);

        UpdateRefreshRateOptions();
    }

    private void OnRefreshRateChanged(int index)
    {
        ResolutionOption option = _options.Exists(x => x.AspectEquals(Screen.currentResolution))
            ? _options.First(x => x.AspectEquals(Screen.currentResolution))
            : new ResolutionOption(Screen.currentResolution);

        Screen.SetResolution(option.Width, option.Height, Screen.fullScreenMode, option.RefreshRates.ClampElement(index));
    }

    private class ResolutionOption
    {
        public int Width;
        public int Height;
        public RefreshRate[] RefreshRates;

        public ResolutionOption(Resolution resolution)
        {
            Width = resolution.width;
            Height = resolution.height;

            // Rates are listed in Screen.resolutions order; for example, 1920x1080 listed at 60
            // and 144 gives two rates.
            RefreshRates =
                Screen.resolutions.Where(x => x.width == Width && x.height == Height).Select(x => x.refreshRateRatio).ToArray();
        }

        /// <summary>
        /// This matches exact width and height, not ratio, so 1280x720 and 1920x1080 do not match.
        /// </summary>
        public bool AspectEquals(Resolution other)
            => other.width == Width && other.height == Height;
    }
}
