/*
 * Drives a book of child Page components, turning them by setting flip targets that each page
 * approaches at a given speed. On enable it collects the pages in hierarchy order, renders each
 * once into the camera's active texture when the pipeline allows it, then opens the page whose UI
 * object is active. SetPage flips every page between the old and new active pages forward or back.
 * HoverPage partly flips the pages in between as a preview, and ClearHover sends them back.
 */
using System;

using UnityEngine;
using UnityEngine.Rendering;

public class PageController : MonoBehaviour
{
    public Camera PageCamera;
    public Canvas PageCanvas;

    public Page[] Pages { get; private set; }
    public Page ActivePage { get; private set; }
    public Page ActiveHover { get; private set; }

    public float PageHoverSpeed = 1f;
    public float PageFlipSpeed = 2f;
    public float PageSpacing = 0.05f;
    public float HoverSpacing = 0.05f;
    public float ReturnPageOffset = 0.25f;

    void OnEnable()
    {
        Pages = GetComponentsInChildren<Page>();
        PrerenderPages();
        // The first page whose UI object is active at enable becomes the active page.
        ActivePage = Array.Find(Pages, x => x.PageUIObject.gameObject.activeSelf);
        SetPage(ActivePage.PageUIObject);
    }

    private void PrerenderPages()
    {
        // The initially active page is remembered because every page is deactivated next.
        Page onActive = Array.Find(Pages, x => x.PageUIObject.gameObject.activeSelf);

        foreach (Page page in Pages)
        {
            page.SetActive(false);
        }

        RenderPipeline.StandardRequest request = new RenderPipeline.StandardRequest();

        // Each page is shown alone, rendered once into the camera's active texture and hidden
        // again. Pipelines that do not support a standard render request skip this step.
        if (RenderPipeline.SupportsRenderRequest(PageCamera, request))
        {
            foreach (Page page in Pages)
            {
                page.SetActive(true, PageCamera.activeTexture);
                request.destination = PageCamera.activeTexture;
                RenderPipeline.SubmitRenderRequest(PageCamera, request);
                page.SetActive(false, PageCamera.activeTexture);
            }
        }

        onActive.SetActive(true, PageCamera.activeTexture);
    }

    public void SetPage(RectTransform pageTrs)
    {
        int index = Array.FindIndex(Pages, x => x.PageUIObject == pageTrs);

        if (index < 0)
        {
            Debug.LogWarning("Attempted to set RectTransform without associated page parented to this controller", this);
            return;
        }

        // The old index is taken before ActivePage changes. On the call from OnEnable it equals
        // the new index, so no page flips.
        int indexOld = Array.FindIndex(Pages, x => x == ActivePage);

        foreach (Page page in Pages)
        {
            // Only the target page's UI stays active, and every other page is hidden.
            page.SetActive(page.PageUIObject == pageTrs, PageCamera.activeTexture);
        }

        // Going forward, pages from the old index up to, but not including, the new one flip to 1.
        // A page still near 0 first jumps to minus its index times PageSpacing; with a spacing of
        // 0.05, page 2 starts at -0.1, staggering the pages by index.
        if (index > indexOld)
        {
            for (int i = indexOld; i < index; i++)
            {
                Page page = Pages[i];

                if (page.CurrentFlip < 0.05)
                {
                    page.SetTargetFlipTimeImmediate(-(i * PageSpacing));
                }

                page.SetTargetFlipTime(1f, PageFlipSpeed);
            }
        }
        else
        {
            // Going back, pages from the new index up to, but not including, the old one flip to
            // 0. A page near 1 first jumps to 1 plus its index times PageSpacing; for example,
            // page 3 jumps to 1.15.
            for (int i = index; i < indexOld; i++)
            {
                Page page = Pages[i];

                if (page.CurrentFlip > 0.95)
                {
                    page.SetTargetFlipTimeImmediate(1f + (i * PageSpacing));
                }

                page.SetTargetFlipTime(0f, PageFlipSpeed);
            }
        }

        ActivePage = Pages[index];
    }

    public void HoverPage(RectTransform pageTrs)
    {
        int index = Array.FindIndex(Pages, x => x.PageUIObject == pageTrs);

        if (index < 0)
        {
            Debug.LogWarning("Attempted to hover RectTransform without associated page parented to this controller", this);
            return;
        }

        int indexActive = Array.FindIndex(Pages, x => x == ActivePage);

        // Hovering a later page lifts the pages from the active one up to it, giving pages farther
        // back more lift. With HoverSpacing 0.05, active page 1 and hovered page 3, page 1 targets
        // 0.1 and page 2 targets 0.05.
        if (index > indexActive)
        {
            for (int i = indexActive; i < index; i++)
            {
                Pages[i].SetTargetFlipTime((index - i) * HoverSpacing, PageHoverSpeed);
            }
        }
        else
        {
            // Hovering an earlier page sets each page from it up to the active one to
            // ReturnPageOffset plus a spacing share. With the defaults, active page 3 and hovered
            // page 1, page 1 targets 0.35 and page 2 targets 0.3.
            for (int i = index; i < indexActive; i++)
            {
                Pages[i].SetTargetFlipTime(ReturnPageOffset + ((indexActive - i) * HoverSpacing), PageHoverSpeed);
            }
        }

        ActiveHover = Pages[index];
    }

    public void ClearHover()
    {
        if (ActiveHover == null)
        {
            return;
        }

        int index = Array.FindIndex(Pages, x => x == ActiveHover);
        int indexActive = Array.FindIndex(Pages, x => x == ActivePage);

        // The pages between are sent back at PageFlipSpeed: to 0 when the hover was ahead of the
        // active page, and to 1 when it was behind. Hovering the active page itself touches
        // nothing.
        if (index > indexActive)
        {
            for (int i = indexActive; i < index; i++)
            {
                Pages[i].SetTargetFlipTime(0, PageFlipSpeed);
            }
        }
        else
        {
            for (int i = index; i < indexActive; i++)
            {
                Pages[i].SetTargetFlipTime(1f, PageFlipSpeed);
            }
        }

        ActiveHover = null;
    }
}
