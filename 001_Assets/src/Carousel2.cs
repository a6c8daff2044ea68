/*
 * Shows a row of icon images, one per configured entry, and slides the row so the current entry
 * sits in place. ScrollToNext and ScrollToPrevious step the index and clamp it to the image list.
 * ScrollTo then stops any running slide and starts a coroutine that eases the content box's
 * anchored x toward an offset built from the widths of the earlier images plus the layout spacing.
 * It also plays the attached audio if there is one and raises IndexChanged. Start has to run
 * first, since it builds the image list that the clamping and the offsets read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Carousel2 : MonoBehaviour, IEndDragHandler
{     
    #region Inspector Variables
    [Space]
    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;
    
    [Space]
    [SerializeField] private RectTransform contentBoxHorizontal;
    [Header("Parts Setup")]
    [SerializeField] private List<CarouselEntry> entries = new List<CarouselEntry>();
    [SerializeField] private Image carouselEntryPrefab;
    
    [Header("Animation Setup")]
    [Range(.25f, 1)]
    [SerializeField] private float duration = .5f;
    [SerializeField] private AnimationCurve easeCurve;
    [SerializeField] private SpriteRenderer backgroundImage;
    #endregion
    #region Events
    public event EventHandler<IndexChangedEventArgs> IndexChanged;
    #endregion
    #region Variables
    private int _currentIndex = 0;

    /// <summary>
    /// Handle to the slide in progress; ScrollTo stops it before starting another, so two
    /// coroutines never write the position at once.
    /// </summary>
    private Coroutine _scrollCoroutine;
    private List<Image> _imagesForEntries = new List<Image>();
    private RectTransform _rectTransform;
    private AudioSource audio;
    #endregion

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so the layout group is
    /// filled in from the children by default.
    /// </summary>
    private void Reset()
    {
        horizontalLayoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
    }

    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        audio = GetComponent<AudioSource>();

        foreach (var entry in entries)
        {
            Image toInstantiate = GameObject.Instantiate(carouselEntryPrefab, contentBoxHorizontal);
            toInstantiate.sprite = entry.Icon;
            _imagesForEntries.Add(toInstantiate);
        }

        // Places the row at the first entry and raises IndexChanged for it, so listeners that
        // subscribed in Awake receive the initial selection.
        ScrollTo(_currentIndex);
    }

    private void ClearCurrentIndex()
    {
    }

    public void ScrollToNext()
    {
        ClearCurrentIndex();
        _currentIndex++;
        // Clamped at the last image: with three images, Next at index 2 stays at 2 but still
        // replays the slide, the sound and the event.
        if (_currentIndex >= _imagesForEntries.Count)
            _currentIndex = _imagesForEntries.Count - 1;
        ScrollTo(_currentIndex);
    }

    public void ScrollToPrevious()
    {
        ClearCurrentIndex();
        _currentIndex--;
        if (_currentIndex < 0)
            _currentIndex = 0;
        ScrollTo(_currentIndex);
    }

    private void ScrollTo(int index)
    {
        _currentIndex = index;
        if (_scrollCoroutine != null)
            StopCoroutine(_scrollCoroutine);

        // The coroutine starts from the content box's current x, so an interrupted slide continues
        // from wherever it had reached.
        _scrollCoroutine = StartCoroutine(LerpToPos(CalculateOffsetOfItemByIndex(_currentIndex)));

        if (audio != null)
        {
            audio.Play();
        }

        IndexChanged?.Invoke(this, new IndexChangedEventArgs(_currentIndex, entries[_currentIndex]));
    }

    private float CalculateOffsetOfItemByIndex(int index)
    {
        // Starts from a fixed -162.5 and moves left by each earlier image's width plus the
        // spacing; with width 100 and spacing 10, index 2 gives -162.5 - 110 - 110 = -382.5.
        float offset = 162.5f * -1;
        for (int i = 0; i < index; i++)
        {
            RectTransform itemRectTransform = _imagesForEntries[i].GetComponent<RectTransform>();

            offset += (itemRectTransform.rect.width + horizontalLayoutGroup.spacing) * -1;
        }

        return offset;
    }

    private void CenterItemInScrollView(ScrollRect scrollRect, RectTransform targetItem)
    {
        RectTransform viewportRectTransform = scrollRect.viewport;
        Rect itemBounds = targetItem.rect;

        float viewportCenterX = viewportRectTransform.rect.center.x;
        float itemCenterX = itemBounds.center.x + targetItem.position.x;

        float scrollOffset = viewportCenterX - itemCenterX;
        scrollRect.horizontalNormalizedPosition = Mathf.Clamp(
            scrollRect.horizontalNormalizedPosition - (scrollOffset / viewportRectTransform.rect.width),
            0f, 1f);
    }

    private IEnumerator LerpToPos(float targetHorizontalPosition)
    {
        float elapsedTime = 0f;
        //=== Locking changes into local variables ==
        float initialPos = contentBoxHorizontal.anchoredPosition.x;

        if (duration > 0)
        {
            // With duration 0.5 and 0.25 s elapsed, the curve is evaluated at 0.5 and the position
            // is lerped that far between start and target.
            while (elapsedTime <= duration)
            {
                float currentValue = easeCurve.Evaluate(elapsedTime / duration);

                float xPos = Mathf.Lerp(initialPos, targetHorizontalPosition, currentValue);
                
                contentBoxHorizontal.anchoredPosition = new Vector2(xPos, contentBoxHorizontal.anchoredPosition.y);
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }
        
        // The last loop frame can stop short of the curve's end, and a non-positive duration skips
        // the loop, so the exact target is set here.
        contentBoxHorizontal.anchoredPosition = new Vector2(targetHorizontalPosition, contentBoxHorizontal.anchoredPosition.y);

    }

    void Update()
    {
    }

    public void OnEndDrag(PointerEventData data)
    {
    }
}

/// <summary>
/// Carries the new index and the entry at that index to IndexChanged listeners.
/// </summary>
public class IndexChangedEventArgs : EventArgs
{
    public readonly int Index;
    public readonly CarouselEntry CarouselEntry;

    public IndexChangedEventArgs(int index, CarouselEntry entry)
    {
        Index = index;
        CarouselEntry = entry;
    }
}
