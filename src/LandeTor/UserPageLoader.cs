using UnityEngine;

namespace LandeTor
{
    public class UserPageLoader : AbstractPageLoader
    {
        public UserPageView CreatePage(int pageIndex, string[] users)
        {
            GameObject page = Instantiate(_pageView);
            UserPageView layout = page.GetComponent<UserPageView>();

            // Layout parent refers to transform of layout handler, so should be context aware
            page.transform.SetParent(_layoutParent, false);
            // Pages sit side by side one screen width apart; page 2 starts at 2 * SCREEN_WIDTH.
            page.transform.localPosition += new Vector3(AbstractScreen.SCREEN_WIDTH * pageIndex,
                                                         0f, 0f);
            // Bars are filled immediately, so the returned page is already populated.
            layout.LayoutUsers(users);

            return layout;
        }
    }
}
