/*
 * Recycles a fixed pool of page views across a longer run of logical page numbers: _pagePoolLookup
 * maps a page number to its pool slot, and _availablePages holds the slots that are free. Init
 * stores the loader and three callbacks. InitialisePagePool must run before anything else, because
 * it builds the pool and both collections. Creating, blanking and populating pages is handed to
 * the callbacks, and GetPage is the only member that adds to the lookup. FocusChanged keeps the
 * focused page and its immediate neighbours mapped and frees the rest, while ClearPage and
 * ClearAllPages return slots to the free list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace LandeTor{
	public class PageHandler {
		/// <summary>
		/// Three slots cover the focused page plus one neighbour on each side; FocusChanged derives
		/// its keep range from this value.
		/// </summary>
		public static readonly int PAGE_POOL_SIZE = 3;
		public int CurrentPage { get; private set; }
		public int PageCount;

		private Dictionary<int, int> _pagePoolLookup;
		private AbstractPageView[] _pagePool;
		private List<int> _availablePages;

		private AbstractPageLoader _pageLoader;

		private Action<int> _populateCallback;
		private Action<int> _createBlankCallback;
		private Action<int> _createPageCallback;

		public void Init(AbstractPageLoader pageLoader, Action<int> populateCallback, Action<int> createBlankCallback, Action<int> createPageCallback) {
			_pageLoader = pageLoader;
			_populateCallback = populateCallback;
			_createBlankCallback = createBlankCallback;
			_createPageCallback = createPageCallback;
		}

		public AbstractPageView[] InitialisePagePool() {
			_pagePoolLookup = new Dictionary<int, int>();
			_availablePages = new List<int>();
			_pagePool = new AbstractPageView[PAGE_POOL_SIZE];

			for(int i = 0; i < PAGE_POOL_SIZE; i++) {
				_availablePages.Add(i);
				_pagePool[i] = _pageLoader.InitialiseEmpty(i);
			}
			return _pagePool;
		}

		public AbstractPageView CurrentPageView(){
			// Falls back to slot 0 when the current page has no slot, so the view returned may
			// belong to another page.
			return _pagePoolLookup.ContainsKey(CurrentPage) ? _pagePool[_pagePoolLookup[CurrentPage]] : _pagePool[0];
		}

		public bool PoolContainsCurrentPage(){
			return _pagePoolLookup.ContainsKey(CurrentPage);
		}

		public AbstractPageView[] GetPagePool(){
			return _pagePool;
		}

		public Dictionary<int, int> GetLookup(){
			return _pagePoolLookup;
		}

		public Transform GetPageTransform(int index){
			var view = GetPageAtIndex(index);
			return view == null ? null : view.transform;
		}

		public void SetPageCount(int pageCount){
			PageCount = pageCount;
		}

		/// <summary>
		/// Does nothing until InitialisePagePool has built the pool.
		/// </summary>
		public void SetLoadType(LevelListID levelListID) {
			if(_pagePool != null) {
				for(int i = 0; i < _pagePool.Length; i++) {
					_pagePool[i].SetType(levelListID.Type);
				}
			}
		}

		/// <summary>
		/// ClearAllPages zeroes PageCount, so it is saved and restored around the call; the
		/// neighbour bounds below depend on it. The start page is requested first, then start-1 and
		/// start+1 where they exist, e.g. start 0 with 5 pages requests 0 and 1. CurrentPage is
		/// only set after the callbacks run, so during them it still reads 0.
		/// </summary>
		public void Reload(int startPage = 0, bool blank = false){
			var pageCount = PageCount;
			ClearAllPages();
			PageCount = pageCount;
			var pagesToLoad = new List<int>();
			pagesToLoad.Add(startPage);
			if (startPage > 0){
				pagesToLoad.Add(startPage-1);
			}
			if (startPage + 1 < PageCount){
				pagesToLoad.Add(startPage+1);
			}
			for (int i = 0; i < pagesToLoad.Count; i++){
				if (blank){
					CreateBlankPage(pagesToLoad[i]);
				}else{
					CreatePage(pagesToLoad[i]);
				}
			}
			CurrentPage = startPage;
		}

		/// <summary>
		/// Runs the populate callback for the current page and each in-range neighbour, whether or
		/// not they already hold content.
		/// </summary>
		public void PopulateBlankPages(){
			var currentPage = CurrentPage;
			var pagesToLoad = new List<int>();
			pagesToLoad.Add(currentPage);
			if (currentPage > 0){
				pagesToLoad.Add(currentPage-1);
			}
			if (currentPage + 1 < PageCount){
				pagesToLoad.Add(currentPage+1);
			}
			for (int i = 0; i < pagesToLoad.Count; i++){
				PopulatePage(pagesToLoad[i]);
			}
		}

		void CreateBlankPage(int page){
			if(_createBlankCallback != null)
				_createBlankCallback(page);
		}

		void CreatePage(int page){
			if(_createPageCallback != null)
				_createPageCallback(page);
		}

		void PopulatePage(int page){
			if(_populateCallback != null)
				_populateCallback(page);
		}

		/// <summary>
		/// Claims the next free slot and maps pageIndex to it. Adding a page number that is already
		/// mapped throws from Dictionary.Add, and with no free slot the slot index is -1.
		/// </summary>
		public AbstractPageView GetPage(int pageIndex){
			var index = GetAvailablePage();
			var page = _pagePool[index];
			_pagePoolLookup.Add(pageIndex, index);
			return page;
		}

		public AbstractPageView GetPageFromPool(int pageIndex){
			return _pagePool[_pagePoolLookup[pageIndex]];
		}

		public bool PoolContainsPage(int pageIndex){
			return _pagePoolLookup.ContainsKey(pageIndex);
		}

		public void FocusChanged(int currentPage){
			CurrentPage = currentPage;
			var toDelete = new List<int>();
			// With a pool of 3 this is 1, so pages more than one away are freed. For example,
			// focusing page 4 clears pages 2 and 6 if mapped, then fills 3, 4 and 5 where missing
			// and in range.
			int difference = Mathf.RoundToInt((PAGE_POOL_SIZE-1) * 0.5f);
			foreach(var kvp in _pagePoolLookup){
				if (kvp.Key >= CurrentPage + (difference + 1) || kvp.Key <= CurrentPage - (difference + 1)){
					toDelete.Add(kvp.Key);
				}
			}
			// Clearing runs before any create so the freed slots are back in the free list when
			// the callbacks claim them.
			for (int i = 0; i < toDelete.Count; i++){
				ClearPage(toDelete[i]);
			}
			if (!_pagePoolLookup.ContainsKey(CurrentPage)){
				CreateBlankPage(CurrentPage);
				PopulatePage(CurrentPage);
			}
			for (int i = 1; i <= difference; i++){
				if (!_pagePoolLookup.ContainsKey(CurrentPage - i) && (CurrentPage - i) >= 0){
					CreateBlankPage(CurrentPage - i);
					PopulatePage(CurrentPage - i);
				}
				if (!_pagePoolLookup.ContainsKey(CurrentPage + i) && PageCount > (CurrentPage + i)){
					CreateBlankPage(CurrentPage + i);
					PopulatePage(CurrentPage + i);
				}
			}
		}

		/// <summary>
		/// Populates every mapped page whose view reports Populated as false, such as pages laid
		/// out blank.
		/// </summary>
		public void CheckAllPopulated(){
			foreach(var kvp in _pagePoolLookup){
				if (!_pagePool[kvp.Value].Populated){
					PopulatePage(kvp.Key);
				}
			}
		}

		/// <summary>
		/// Refills the free list in slot order 0, 1, 2 and resets CurrentPage and PageCount to 0.
		/// </summary>
		public virtual void ClearAllPages(){
			_availablePages.Clear();
			_pagePoolLookup.Clear();
			for (int i = 0; i < PAGE_POOL_SIZE; i++){
				_pagePool[i].Clear();
				_pagePool[i].gameObject.SetActive(false);
				_availablePages.Add(i);
			}
			Resources.UnloadUnusedAssets();
			CurrentPage = 0;
			PageCount = 0;
		}

		public void ClearAllOtherPages(){
			var toDelete = new List<int>();
			foreach(var kvp in _pagePoolLookup){
				if (kvp.Key != CurrentPage){
					toDelete.Add(kvp.Key);
				}
			}
			for (int i = 0; i < toDelete.Count; i++){
				ClearPage(toDelete[i]);
			}
		}

		/// <summary>
		/// index must be a mapped page number; its slot goes to the back of the free list before
		/// the mapping is dropped.
		/// </summary>
		public void ClearPage(int index){
			var page = GetPageAtIndex(index);
			page.Clear();
			page.gameObject.SetActive(false);
			_availablePages.Add(_pagePoolLookup[index]);
			_pagePoolLookup.Remove(index);
		}

		public AbstractPageView GetPageAtIndex(int index){
			bool hasPage = _pagePoolLookup.ContainsKey(index);
			if (!hasPage){
				return null;
			}else{
				return _pagePool[_pagePoolLookup[index]];
			}
		}

		/// <summary>
		/// Deactivates every slot except the one CurrentPageView returns, which is slot 0 when the
		/// current page is unmapped.
		/// </summary>
		public void HideExtraPages(){
			for (int i = 0; i < _pagePool.Length; i++){
				if (_pagePool[i] != CurrentPageView()){
					_pagePool[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Fills any mapped page that is still unpopulated, then asks Unity to unload assets that
		/// are no longer referenced.
		/// </summary>
		public void SwipeComplete(int currentPage){
			CheckAllPopulated();
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Takes free slots from the front of the list; logs a warning and returns -1 when none are
		/// free.
		/// </summary>
		int GetAvailablePage(){
			if (_availablePages.Count > 0){
				var index = _availablePages[0];
				_availablePages.RemoveAt(0);
				return index;
			}
			Debug.LogWarning("No available pages in the page pool. SOMETHING went wrong.");
			return -1;
		}
	}
}
