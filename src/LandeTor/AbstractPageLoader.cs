/*
 * Builds page views from a prefab: Init must run first to store the parent and the prefab, then
 * each InitialiseEmpty call clones the prefab under that parent, shifts it right one screen width
 * per page index and sets up its groups.
 */
using UnityEngine;

namespace LandeTor
{
    public abstract class AbstractPageLoader : MonoBehaviour
    {
        protected Transform _layoutParent = null;
        protected GameObject _pageView = null;
        
        public void Init(Transform layoutParent, GameObject pageViewPrefab)
        {
            _layoutParent = layoutParent;
            _pageView = pageViewPrefab;
        }

        public AbstractPageView InitialiseEmpty(int pageIndex)
        {
            GameObject go = Instantiate(_pageView);
            go.transform.SetParent(_layoutParent, false);
            // SetParent with false keeps the prefab's local values, so page 2 sits two screen
            // widths right of where page 0 sits.
            go.transform.localPosition += new Vector3((AbstractScreen.SCREEN_WIDTH * pageIndex), 0, 0);

            AbstractPageView view = go.GetComponent<AbstractPageView>();
            view.InitialiseGroups();

            return view;
        }
    }
}
