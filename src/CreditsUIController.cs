/*
 * Scrolls the credits back to the top each time the view activates. The back button asks
 * GameManager for the title UI and is ignored while this view is inactive.
 */
using CUL.UI;
using UnityEngine;
using UnityEngine.UI;

public class CreditsUIController : UIViewController
{
    public ScrollRect scrollRect;

    public override void ViewDidActivate()
    {
        RefreshScrollRect();
    }

    private void RefreshScrollRect()
    {
        scrollRect.verticalNormalizedPosition = 1.0f; 
    }

    public void BackButtonCallback()
    {
        if (!IsActive)
        {
            return;
        }

        GameManager.instance.RequestTitleUICallback();
    }
}
