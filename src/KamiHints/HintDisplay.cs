/*
 * Draws a step-by-step hint over the puzzle and can flash the hinted region's colour. Init
 * supplies the prefabs and cameras, and SetPuzzle supplies the level and colour palette; both must
 * run before any hint coroutine. ShowStep places a numbered target on the palette slot and a
 * second target on the hinted tile. It then runs one of three line-drawing coroutines to join them
 * with animated lines and an arrowhead. Every object it spawns goes into _activeHintGraphics for
 * HideHint to destroy. FlashTile and UnFlashTile share _fadePerc, so a cancelled flash fades out
 * from wherever the running flash had reached.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KamiModel;
using UnityEngine;
using UnityEngine.UI;

namespace KamiHints
{
    public class HintDisplay : MonoBehaviour
    {
        private const float TILE_FADE_TIME = 0.5f;
        private const float COLOUR_FADE_TIME = 0.3f;
        private const float LINE_TIME = 0.6f;
        private const float ARROW_FADE_TIME = 0.2f;
        /// <summary>
        /// Line and arrow sizes and offsets are in the local units of _hintsGraphicParent. Lines
        /// and arrows are placed at LINE_DEPTH and targets at TARGET_DEPTH.
        /// </summary>
        private const float LINE_WIDTH = 9f;
        /// <summary>
        /// Distance kept between an arrowhead and the end target's centre, measured back along the
        /// line.
        /// </summary>
        private const float ARROW_SPACING = 105f;
        private const float TARGET_DEPTH = 2.74f;
        private const float LINE_DEPTH = -8f;

        private Transform _hintsGraphicParent;
        private GameObject _hintTargetPrefab;
        private GameObject _hintLinePrefab;
        private GameObject _hintArrowPrefab;

        private Camera _uiCamera;
        private AllRendering _allRendering;
        private LandeTor.ColorSelection _colours;
        private LevelDirector _levelDirector;

        /// <summary>
        /// Holds every target, line and arrow spawned by ShowStep and its line coroutines. It stays
        /// null until the first ShowStep, which is why HideHint checks for null.
        /// </summary>
        private List<GameObject> _activeHintGraphics;

        /// <summary>
        /// Current flash strength. FlashTile drives it up and down, and UnFlashTile reads it to
        /// fade out from the same level.
        /// </summary>
        private float _fadePerc;

        /// <summary>
        /// Rotation that ShowStep applies to the end target. Only DrawOneConnectingLine assigns it.
        /// </summary>
        private float _arrowAngle;
        public void Init(Transform hintsGraphicParent, GameObject hintTargetPrefab, GameObject hintLinePrefab, GameObject hintArrowPrefab, Camera uiCamera)
        {
            _hintsGraphicParent = hintsGraphicParent;
            _hintTargetPrefab = hintTargetPrefab;
            _hintLinePrefab = hintLinePrefab;
            _hintArrowPrefab = hintArrowPrefab;
            _uiCamera = uiCamera;
            // Scene lookup for the renderer whose PuzzleCamera converts tile positions to screen
            // space in ShowStep.
            _allRendering = FindObjectOfType<AllRendering>();
        }

        public void SetPuzzle(LevelDirector director, LandeTor.ColorSelection colorSelection)
        {
            _levelDirector = director;
            _colours = colorSelection;
        }

        public IEnumerator FlashTile(TakenMove hint)
        {
            PuzzleModel puzzle = _levelDirector.GetPuzzle();

            // At 2 per second, the fade rises from 0 to 1 in about 0.5 s and falls back in about
            // 0.5 s, so one flash takes about a second.
            float step = 2f;
            _fadePerc = 0f;

            while (_fadePerc < 1.0f)
            {
                _fadePerc += step * Time.deltaTime;
                puzzle.FlashFadeRegion(hint.Location, _fadePerc);
                yield return new WaitForEndOfFrame(); ;
            }
            // The loop ends once _fadePerc drops below 0, so the last value passed here can be
            // slightly negative. The call after the loop pins the region back to 0.
            while (_fadePerc >= 0f)
            {
                _fadePerc -= step * Time.deltaTime;
                puzzle.FlashFadeRegion(hint.Location, _fadePerc);
                yield return new WaitForEndOfFrame(); ;
            }
           
            puzzle.FlashFadeRegion(hint.Location,0f);

            _fadePerc = 0f;
        }

        public void CancelFlash(TakenMove hint)
        {
            // Runs on this MonoBehaviour, so a later HideHint (StopAllCoroutines) can cut this
            // fade short.
            StartCoroutine(UnFlashTile(hint));
        }



        private IEnumerator UnFlashTile(TakenMove hint)
        {
            PuzzleModel puzzle = _levelDirector.GetPuzzle();
            Region region = puzzle.GetTileAt(hint.Location).TheRegion;

            // A nearly invisible flash is cleared at once instead of animated.
            if (_fadePerc < 0.1f)
            {
                puzzle.FlashFadeRegion(region, 0f);
                yield break;
            }

            // The step is scaled to the current level, so every fade-out takes about
            // COLOUR_FADE_TIME. For example, 0.6 / 0.3 gives a step of 2 per second, which reaches
            // 0 in 0.3 s.
            float step = _fadePerc/COLOUR_FADE_TIME;

            while (_fadePerc >= 0f)
            {
                _fadePerc -= step * Time.deltaTime;
                puzzle.FlashFadeRegion(region, _fadePerc);
                yield return new WaitForEndOfFrame(); ;
            }

            puzzle.FlashFadeRegion(region,0f);
        }

        public void HideHint()
        {
            // Stops any flash or hint animation still running before the spawned graphics are
            // destroyed.
            StopAllCoroutines();

            if (_activeHintGraphics != null)
            {
                for (int i = 0; i < _activeHintGraphics.Count; i++)
                {
                    Destroy(_activeHintGraphics[i]);
                }

                _activeHintGraphics.Clear();
            }
        }

        public IEnumerator ShowStep(TakenMove hint, int hintIndex)
        {
            // A fresh list is created for each step. HideHint destroys only the objects in the
            // list that is current when it is called.
            _activeHintGraphics = new List<GameObject>();

            // The start target sits on the palette slot for the hint's colour.
            Vector2 position = _colours.GetSlotPosition(hint.Color);

            GameObject hintTargetStart = Instantiate(_hintTargetPrefab);
            hintTargetStart.transform.SetParent(_hintsGraphicParent,false);
            hintTargetStart.transform.position = new Vector3(position.x,position.y,TARGET_DEPTH);

            _activeHintGraphics.Add(hintTargetStart);

            // Waits one frame between spawning the start target and computing the tile position.
            yield return new WaitForEndOfFrame();

            Vector3 tilePosition = TriangleUtils.GetLocalPosition(hint.Location);

            // Side selects one of the two triangles in a grid cell. Side 0 is shifted up and right
            // by half a cell, and the other side down and left, so the target lands inside the
            // hinted triangle.
            if (hint.Location.Side == 0)
            {
                tilePosition.x += (TriangleUtils.GRID_SIZE * 0.5f);
                tilePosition.y += (TriangleUtils.EQ_TRI_HEIGHT * TriangleUtils.GRID_SIZE * 0.5f);
            }

            else
            {
                tilePosition.x -= (TriangleUtils.GRID_SIZE * 0.5f);
                tilePosition.y -= (TriangleUtils.EQ_TRI_HEIGHT * TriangleUtils.GRID_SIZE * 0.5f);
            }

            // Converts the tile point in three steps: tile space to puzzle world, puzzle world to
            // screen via the puzzle camera, and screen to UI world via the UI camera. This lets a
            // UI-space target cover a tile drawn by another camera.
            tilePosition = _levelDirector.GetTilesView().TileToWorldPos(tilePosition);
            tilePosition = _allRendering.PuzzleCamera.WorldToScreenPoint(tilePosition);
            tilePosition = _uiCamera.ScreenToWorldPoint(tilePosition);

            GameObject hintTargetEnd = Instantiate(_hintTargetPrefab);
            hintTargetEnd.transform.SetParent(_hintsGraphicParent, false);
            hintTargetEnd.transform.position = tilePosition;
            // The world position from ScreenToWorldPoint carries the UI camera's depth, so z is
            // reset to TARGET_DEPTH in local space.
            hintTargetEnd.transform.localPosition = new Vector3(hintTargetEnd.transform.localPosition.x, hintTargetEnd.transform.localPosition.y, TARGET_DEPTH);

            _activeHintGraphics.Add(hintTargetEnd);

            HintTarget startTarget = hintTargetStart.GetComponent<HintTarget>();
            HintTarget endTarget = hintTargetEnd.GetComponent<HintTarget>();

            startTarget.Show(hintIndex + 1, HintTarget.FillOrigin.Top);

            // Lines start drawing only after the start target has finished appearing.
            yield return new WaitForSeconds(HintTarget.APPEAR_SPEED);

            float gap = hintTargetEnd.transform.localPosition.x - hintTargetStart.transform.localPosition.x;

            // Targets whose horizontal gap is no more than one target width get a single straight
            // line, as does an end target above local y 1000. For example, width 120 and gap 80
            // gives one line.
            bool tooClose = Mathf.Abs(gap) <= hintTargetEnd.GetComponent<RectTransform>().sizeDelta.x || hintTargetEnd.transform.localPosition.y > 1000f;

            // In wide layouts this replaces the test above with the vertical gap alone, because
            // the elbow route there runs horizontally first.
            if (PuzzleLayout.Wide())
            {
                float gapVertical = hintTargetEnd.transform.localPosition.y - hintTargetStart.transform.localPosition.y;
                tooClose = Mathf.Abs(gapVertical) <= hintTargetEnd.GetComponent<RectTransform>().sizeDelta.x;
            }
            
            bool oneLine = false;

            if (tooClose)
            {
                oneLine = true;
                yield return StartCoroutine(DrawOneConnectingLine(hintTargetStart, hintTargetEnd));
            }
            else
            {
                yield return StartCoroutine(PuzzleLayout.Wide() ? DrawTwoConnectingLinesIPAD(hintTargetStart, hintTargetEnd) : DrawTwoConnectingLines(hintTargetStart, hintTargetEnd));
            }
            
            // The end target fills from the bottom after a straight line. After an elbow it fills
            // from the side the horizontal leg comes from: Left when the palette slot is left of
            // the tile, otherwise Right.
            HintTarget.FillOrigin fillOrigin = oneLine ? HintTarget.FillOrigin.Bottom : position.x < tilePosition.x ? HintTarget.FillOrigin.Left  : HintTarget.FillOrigin.Right;
            
            endTarget.transform.localRotation = Quaternion.AngleAxis(_arrowAngle, Vector3.forward);
            endTarget.ShowWithoutNumber(hintIndex + 1, fillOrigin);

            yield return new WaitForSeconds(0.9f);
        }

        /// <summary>
        /// Draws an elbow from the start target: vertical to the end target's height, then
        /// horizontal into the end target, then an arrowhead. For example, start (0,0), end
        /// (300,500) and target height 100 give a vertical line at x 0, centred at y 270 and 460
        /// long. The horizontal line is centred at x 125.5 on y 500 and is 260 long, and the arrow
        /// sits at (195,500).
        /// </summary>
        private IEnumerator DrawTwoConnectingLines(GameObject hintTargetStart, GameObject hintTargetEnd)
        {
            Vector3 startPos = hintTargetStart.transform.localPosition;
            Vector3 endPos = hintTargetEnd.transform.localPosition;
            
            GameObject verticalLine = Instantiate(_hintLinePrefab);
            verticalLine.transform.SetParent(_hintsGraphicParent, false);

            _activeHintGraphics.Add(verticalLine);

            float hintTargetSize = hintTargetEnd.GetComponent<RectTransform>().sizeDelta.y;

            float deltaX = endPos.x - startPos.x;
            float deltaY = endPos.y - startPos.y;
            // Centres the vertical leg between the targets, moved up by 0.2 of a target height.
            // Its length is deltaY shortened by 0.4 of a target height.
            float lineY = startPos.y + deltaY * 0.5f + hintTargetSize * ARROW_FADE_TIME;

            float lineSize = deltaY - hintTargetSize * 0.4f;

            verticalLine.transform.localPosition = new Vector3(startPos.x, lineY, LINE_DEPTH);
            verticalLine.GetComponent<RectTransform>().sizeDelta = new Vector2(LINE_WIDTH, lineSize);

            bool goingRight = endPos.x > startPos.x;
            // dir pulls the horizontal leg's centre back toward the start and sets how much target
            // height its length gives up.
            int dir = goingRight ? -1:1;

            GameObject horizontalLine = Instantiate(_hintLinePrefab);
            horizontalLine.transform.SetParent(_hintsGraphicParent, false);

            _activeHintGraphics.Add(horizontalLine);
            
            float lineX = startPos.x + deltaX * 0.5f + dir * (hintTargetSize * ARROW_FADE_TIME);
            lineSize = Mathf.Abs(deltaX + dir * (hintTargetSize * 0.4f));
            
            // Nudges the horizontal leg half a line width (4.5 of LINE_WIDTH 9) toward the start,
            // so it meets the vertical leg's centre line.
            horizontalLine.transform.localPosition = new Vector3(lineX + (goingRight ? -4.5f : 4.5f), endPos.y , LINE_DEPTH);
            horizontalLine.GetComponent<RectTransform>().sizeDelta = new Vector2(LINE_WIDTH, lineSize);
            horizontalLine.transform.localRotation = Quaternion.AngleAxis(goingRight ? 270: 90, Vector3.forward);
            
            Image vertLineImage = verticalLine.GetComponent<Image>();
            Image horiLineImage = horizontalLine.GetComponent<Image>();
            
            vertLineImage.fillAmount = 0f;
            horiLineImage.fillAmount = 0f;

            // The legs fill one after the other: vertical, then horizontal, then the arrow fades
            // in. Each wait matches its tween's duration.
            vertLineImage.DOFillAmount(1f, LINE_TIME);
            yield return new WaitForSeconds(LINE_TIME);

            // Lines longer than 1200 fill to 0.99 and others to 0.975.
            horiLineImage.DOFillAmount(lineSize > 1200 ? 0.99f : 0.975f, LINE_TIME);
            yield return new WaitForSeconds(LINE_TIME);

            GameObject arrowHead = Instantiate(_hintArrowPrefab);
            arrowHead.transform.SetParent(_hintsGraphicParent, false);
            // The arrow is measured along the horizontal leg from the corner point (start x, end
            // y), so it lands ARROW_SPACING short of the end target.
            arrowHead.transform.localPosition = GetArrowPos(new Vector3(startPos.x, endPos.y, LINE_DEPTH),endPos);
            arrowHead.transform.localRotation = Quaternion.AngleAxis(goingRight ? 270: 90, Vector3.forward);

            _activeHintGraphics.Add(arrowHead);

            CanvasGroup arrowCanvas = arrowHead.GetComponent<CanvasGroup>();

            arrowCanvas.alpha = 0f;

            arrowCanvas.DOFade(1f, ARROW_FADE_TIME);

            yield return new WaitForSeconds(ARROW_FADE_TIME);
        }
        
        /// <summary>
        /// Elbow route for wide layouts: horizontal first along the start target's height, then
        /// vertical along the end target's x, then an arrowhead. The first leg always rotates 90
        /// degrees, and the second points down (180) or up (0).
        /// </summary>
        private IEnumerator DrawTwoConnectingLinesIPAD(GameObject hintTargetStart, GameObject hintTargetEnd)
        {
            Vector3 startPos = hintTargetStart.transform.localPosition;
            Vector3 endPos = hintTargetEnd.transform.localPosition;
            
            GameObject firstLine = Instantiate(_hintLinePrefab);
            firstLine.transform.SetParent(_hintsGraphicParent, false);

            _activeHintGraphics.Add(firstLine);

            float hintTargetSize = hintTargetEnd.GetComponent<RectTransform>().sizeDelta.y;

            float deltaX = endPos.x - startPos.x;
            float deltaY = endPos.y - startPos.y;

            float lineSize = deltaY - hintTargetSize * 0.4f;

            // Centres the horizontal leg between the targets, moved back by 0.2 of a target
            // height. Its length is deltaX plus 0.4 of a target height, taken as an absolute
            // value.
            float lineX = startPos.x + deltaX * 0.5f - hintTargetSize * ARROW_FADE_TIME;

            lineSize = Mathf.Abs(deltaX + hintTargetSize * 0.4f);

            firstLine.transform.localPosition = new Vector3(lineX, startPos.y, LINE_DEPTH);
            firstLine.GetComponent<RectTransform>().sizeDelta = new Vector2(LINE_WIDTH, lineSize);
            firstLine.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);

            bool goingDown = endPos.y < startPos.y;
            int dir = goingDown ? 1 : -1;

            GameObject secondLine = Instantiate(_hintLinePrefab);
            secondLine.transform.SetParent(_hintsGraphicParent, false);

            _activeHintGraphics.Add(secondLine);

            lineSize = Mathf.Abs(deltaY + dir * (hintTargetSize * 0.4f));
            // When going down, dir is 1, which lengthens the vertical leg by 0.4 of a target
            // height and moves its centre up by 0.2 of a height plus 4 units.
            float lineY = startPos.y + deltaY * 0.5f + dir * (hintTargetSize * ARROW_FADE_TIME) + dir * 4;

            secondLine.transform.localPosition = new Vector3(endPos.x, lineY, LINE_DEPTH);
            secondLine.GetComponent<RectTransform>().sizeDelta = new Vector2(LINE_WIDTH, lineSize);
            secondLine.transform.localRotation = Quaternion.AngleAxis(goingDown ? 180 : 0, Vector3.forward);

            Image vertLineImage = firstLine.GetComponent<Image>();
            Image horiLineImage = secondLine.GetComponent<Image>();

            vertLineImage.fillAmount = 0f;
            horiLineImage.fillAmount = 0f;

            vertLineImage.DOFillAmount(1f, LINE_TIME);
            yield return new WaitForSeconds(LINE_TIME);

            horiLineImage.DOFillAmount(lineSize > 1200 ? 0.99f : 0.975f, LINE_TIME);
            yield return new WaitForSeconds(LINE_TIME);

            GameObject arrowHead = Instantiate(_hintArrowPrefab);
            arrowHead.transform.SetParent(_hintsGraphicParent, false);

            // The start point is exactly ARROW_SPACING from endPos, so GetArrowPos returns that
            // start point unchanged. Going down, the arrow sits 105 above the end target's centre.
            arrowHead.transform.localPosition = GetArrowPos(new Vector3(endPos.x, endPos.y + dir * ARROW_SPACING,LINE_DEPTH),endPos);
            arrowHead.transform.localRotation = Quaternion.AngleAxis(goingDown ? 180 : 0, Vector3.forward);

            _activeHintGraphics.Add(arrowHead);

            CanvasGroup arrowCanvas = arrowHead.GetComponent<CanvasGroup>();

            arrowCanvas.alpha = 0f;

            arrowCanvas.DOFade(1f, ARROW_FADE_TIME);

            yield return new WaitForSeconds(ARROW_FADE_TIME);
        }

        /// <summary>
        /// Joins the targets with one straight line, centred at their midpoint and 0.85 of a target
        /// height shorter than the distance between them. It also sets _arrowAngle, which rotates
        /// the line, the arrowhead and, in ShowStep, the end target.
        /// </summary>
        private IEnumerator DrawOneConnectingLine(GameObject hintTargetStart, GameObject hintTargetEnd)
        {
            Vector3 startPos = hintTargetStart.transform.localPosition;
            Vector3 endPos = hintTargetEnd.transform.localPosition;
            
            GameObject verticalLine = Instantiate(_hintLinePrefab);
            verticalLine.transform.SetParent(_hintsGraphicParent, false);

            _activeHintGraphics.Add(verticalLine);

            float hintTargetSize = hintTargetEnd.GetComponent<RectTransform>().sizeDelta.y;

            float deltaX = endPos.x - startPos.x;
            float deltaY = endPos.y - startPos.y;
            float lineX = startPos.x + deltaX * 0.5f;
            float lineY = startPos.y + deltaY * 0.5f;

            float lineSize = Vector3.Distance(startPos, endPos) - hintTargetSize * 0.85f;

            // Subtracting 90 degrees turns an upward-pointing sprite to face along the line. For
            // example, a delta of (0,200) gives 90 - 90 = 0, and (200,0) gives -90.
            _arrowAngle = Mathf.Atan2(deltaY, deltaX) * 180f / Mathf.PI - 90f;

            verticalLine.transform.localPosition = new Vector3(lineX, lineY, LINE_DEPTH);
            verticalLine.GetComponent<RectTransform>().sizeDelta = new Vector2(LINE_WIDTH, lineSize);
            verticalLine.transform.localRotation = Quaternion.AngleAxis(_arrowAngle, Vector3.forward);
           
            Image vertLineImage = verticalLine.GetComponent<Image>();
            vertLineImage.fillAmount = 0f;

            vertLineImage.DOFillAmount(lineSize > 1200 ? 0.99f : 0.975f, LINE_TIME);
            yield return new WaitForSeconds(LINE_TIME);

            GameObject arrowHead = Instantiate(_hintArrowPrefab);
            arrowHead.transform.SetParent(_hintsGraphicParent, false);
            // Places the arrow ARROW_SPACING back from the end target along the straight line.
            arrowHead.transform.localPosition = GetArrowPos(startPos,endPos);
            arrowHead.transform.localRotation = Quaternion.AngleAxis(_arrowAngle, Vector3.forward);

            _activeHintGraphics.Add(arrowHead);

            CanvasGroup arrowCanvas = arrowHead.GetComponent<CanvasGroup>();

            arrowCanvas.alpha = 0f;

            arrowCanvas.DOFade(1f, ARROW_FADE_TIME);

            yield return new WaitForSeconds(ARROW_FADE_TIME);
        }

        /// <summary>
        /// Returns the point ARROW_SPACING short of end on the line from start, with z set to
        /// LINE_DEPTH. If start and end are closer than ARROW_SPACING, the point falls behind
        /// start. If they coincide, Normalize yields a zero vector and start is returned.
        /// </summary>
        private Vector3 GetArrowPos(Vector3 start, Vector3 end)
        {
            Vector3 direction = end - start;
            direction.Normalize();

            Vector3 arrowPos = start + (Vector3.Distance(start, end) - ARROW_SPACING) * direction;

            return new Vector3(arrowPos.x,arrowPos.y,LINE_DEPTH);
        }
    }
}
