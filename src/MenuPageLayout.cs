/*
 * Computes every rectangle of a secondary menu page from one safe area and stores them in a single
 * immutable value. A scale unit taken from a 1280×720 reference drives all sizes. When the panel
 * is narrow, the page switches to a stacked header.
 */
using UnityEngine;

/// <summary>
/// Responsive, renderer-independent geometry shared by secondary menu screens.
/// It centers one bounded panel inside the given safe rectangle and derives all child
/// rectangles from that panel.
/// </summary>
public readonly struct MenuPageLayout
{
    public readonly Rect panel;
    public readonly Rect title;
    public readonly Rect subtitle;
    public readonly Rect wallet;
    public readonly Rect content;
    public readonly Rect back;
    public readonly Rect action;
    public readonly Rect footnote;
    public readonly float unit;
    public readonly float pad;
    public readonly bool narrow;

    public MenuPageLayout(Rect safe)
    {
        // unit is the smaller of the width and height ratios to 1280×720, clamped to 0.75–1.6; a
        // 1920×1080 safe area gives 1.5.
        unit = Mathf.Clamp(Mathf.Min(safe.width / 1280f, safe.height / 720f), 0.75f, 1.6f);
        float outer = 16f * unit;
        // The panel is capped at 1240 units wide but always keeps a 16-unit margin inside the safe
        // area.
        float panelWidth = Mathf.Min(1240f * unit, safe.width - 2f * outer);
        float panelHeight = Mathf.Min(790f * unit, safe.height - 2f * outer);
        panel = new Rect(safe.center.x - panelWidth / 2f,
            safe.center.y - panelHeight / 2f, panelWidth, panelHeight);
        pad = 24f * unit;
        // When narrow, the wallet moves beneath the subtitle at full content width and the header
        // grows from 116 to 176 units.
        narrow = panelWidth < 620f * unit;

        float contentWidth = panelWidth - 2f * pad;
        float titleY = panel.y + pad - 2f * unit;
        float headerH = (narrow ? 176f : 116f) * unit;
        float walletW = (narrow ? contentWidth : 176f * unit);
        float gap = 32f * unit;
        float titleW = narrow ? contentWidth : contentWidth - walletW - gap;

        title = new Rect(panel.x + pad, titleY, titleW, 38f * unit);
        subtitle = new Rect(title.x, title.yMax + 6f * unit, titleW, 40f * unit);
        wallet = new Rect(narrow ? title.x : panel.xMax - pad - walletW,
            narrow ? (subtitle.yMax + 10f * unit) : panel.y + pad + 2f * unit,
            walletW, narrow ? 44f * unit : 60f * unit);

        float buttonFooter = 90f * unit;
        float buttonH = 46f * unit;
        // Content fills the space between the header and the button footer, and is kept at least
        // one pixel tall so short panels don't produce a negative height.
        content = new Rect(title.x, panel.y + headerH, contentWidth,
            Mathf.Max(1f, panelHeight - headerH - buttonFooter));
        float backW = Mathf.Min(160f * unit, contentWidth * 0.32f);
        float actionW = Mathf.Min(320f * unit, contentWidth - backW - 12f * unit);
        back = new Rect(title.x, panel.yMax - 72f * unit, backW, buttonH);
        action = new Rect(panel.xMax - pad - actionW, back.y, actionW, buttonH);
        footnote = new Rect(title.x, back.yMax + 5f * unit, contentWidth, 17f * unit);
    }
}
