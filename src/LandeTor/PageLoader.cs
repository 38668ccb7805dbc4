/*
 * Instantiates the page prefab under the layout parent and shifts it right by one screen width per
 * page index, so page 2 sits two widths across. It then lays out the given levels on it.
 */
using UnityEngine;

namespace LandeTor{
    public class PageLoader : AbstractPageLoader {

        public PageLoader() : base() { }

        public PageView CreatePage(int pageIndex, LevelInfo[] levels) {
            GameObject pageGO = MonoBehaviour.Instantiate(_pageView);
            PageView pageView = pageGO.GetComponent<PageView>();
            pageGO.transform.SetParent(_layoutParent, false);
            pageGO.transform.localPosition += new Vector3(AbstractScreen.SCREEN_WIDTH * pageIndex, 0f, 0f);
            pageView.LayoutLevels(levels);
            return pageView;
        }
    }
}
