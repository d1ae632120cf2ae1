/*
 * A templated wizard shows one page at a time from its Pages collection inside the template part
 * named PART_PageContent. It also tracks whether moving back, moving forward or finishing is
 * allowed. Setting CurrentPageIndex swaps the shown page, raises PageChanged and recomputes the
 * three flags. GoToNextPage, GoToPreviousPage and Finish act only when the matching flag is true.
 * The flags also depend on the current page's IsValid, which the control watches on each added
 * page. The index starts at -1 and moves to the first page once the template is applied.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using System;
using System.Collections.ObjectModel;

namespace EvroFen.Views.Controls
{
    public class WizardControl : TemplatedControl
    {
        private ObservableCollection<WizardPage> _pages;
        private int _currentPageIndex;
        private bool _canGoNext;
        private bool _canGoPrevious;
        private bool _canFinish;
        /// <summary>
        /// Stays null until OnApplyTemplate finds the template part, and UpdateCurrentPage does
        /// nothing while it is null.
        /// </summary>
        private ContentControl _contentControl;

        // Define property keys
        public static readonly DirectProperty<WizardControl, ObservableCollection<WizardPage>> PagesProperty =
            AvaloniaProperty.RegisterDirect<WizardControl, ObservableCollection<WizardPage>>(
                nameof(Pages),
                o => o.Pages);

        /// <summary>
        /// Registered with a setter, so a binding that writes it goes through the CurrentPageIndex
        /// setter and its side effects.
        /// </summary>
        public static readonly DirectProperty<WizardControl, int> CurrentPageIndexProperty =
            AvaloniaProperty.RegisterDirect<WizardControl, int>(
                nameof(CurrentPageIndex),
                o => o.CurrentPageIndex,
                (o, v) => o.CurrentPageIndex = v);

        /// <summary>
        /// No setter is registered for this or the two flags below, so only the control changes
        /// them, through its private setters.
        /// </summary>
        public static readonly DirectProperty<WizardControl, bool> CanGoNextProperty =
            AvaloniaProperty.RegisterDirect<WizardControl, bool>(
                nameof(CanGoNext),
                o => o.CanGoNext);

        public static readonly DirectProperty<WizardControl, bool> CanGoPreviousProperty =
            AvaloniaProperty.RegisterDirect<WizardControl, bool>(
                nameof(CanGoPrevious),
                o => o.CanGoPrevious);

        public static readonly DirectProperty<WizardControl, bool> CanFinishProperty =
            AvaloniaProperty.RegisterDirect<WizardControl, bool>(
                nameof(CanFinish),
                o => o.CanFinish);

        // Events
        public event EventHandler<WizardPageChangedEventArgs> PageChanged;
        public event EventHandler WizardFinished;
        public event EventHandler WizardCancelled;

        public WizardControl()
        {
            _pages = new ObservableCollection<WizardPage>();
            // Minus one means no page is selected; OnApplyTemplate moves to index 0 if any pages
            // exist.
            _currentPageIndex = -1;

            // Subscribe to collection changes, and to the validity of each page added
            _pages.CollectionChanged += (s, e) =>
            {
                // NewItems is null for removals and resets, so the empty array skips the loop in
                // those cases.
                foreach (WizardPage page in e.NewItems ?? Array.Empty<WizardPage>())
                    page.PropertyChanged += (_, args) => { if (args.Property == WizardPage.IsValidProperty) UpdateNavigationState(); };
                UpdateNavigationState();
            };
        }

        public ObservableCollection<WizardPage> Pages => _pages;

        public int CurrentPageIndex
        {
            get => _currentPageIndex;
            set
            {
                // SetAndRaise returns false for an unchanged value, so setting the same index
                // again neither raises PageChanged nor recomputes the flags.
                if (SetAndRaise(CurrentPageIndexProperty, ref _currentPageIndex, value))
                {
                    UpdateCurrentPage();
                    UpdateNavigationState();
                }
            }
        }

        public bool CanGoNext
        {
            get => _canGoNext;
            private set => SetAndRaise(CanGoNextProperty, ref _canGoNext, value);
        }

        public bool CanGoPrevious
        {
            get => _canGoPrevious;
            private set => SetAndRaise(CanGoPreviousProperty, ref _canGoPrevious, value);
        }

        public bool CanFinish
        {
            get => _canFinish;
            private set => SetAndRaise(CanFinishProperty, ref _canFinish, value);
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            _contentControl = e.NameScope.Find<ContentControl>("PART_PageContent");

            // Initialize with first page if available
            if (Pages.Count > 0 && CurrentPageIndex == -1)
            {
                // This goes through the setter, which already displays the page. The else branch
                // is needed when the index was set before the template existed, so that page is
                // placed into the newly found content control.
                CurrentPageIndex = 0;
            }
            else
            {
                UpdateCurrentPage();
            }

            UpdateNavigationState();
        }

        public void GoToNextPage()
        {
            if (CanGoNext)
            {
                CurrentPageIndex++;
            }
        }

        public void GoToPreviousPage()
        {
            if (CanGoPrevious)
            {
                CurrentPageIndex--;
            }
        }

        public void Finish()
        {
            if (CanFinish)
            {
                WizardFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            WizardCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The old page is read from the content control rather than from an index, so OldPage is
        /// null on the first display or after the content was cleared.
        /// </summary>
        private void UpdateCurrentPage()
        {
            if (_contentControl == null)
                return;

            var oldPage = _contentControl.Content as WizardPage;
            WizardPage newPage = null;

            if (CurrentPageIndex >= 0 && CurrentPageIndex < Pages.Count)
            {
                newPage = Pages[CurrentPageIndex];
                _contentControl.Content = newPage;
            }
            else
            {
                // An index of -1 or past the end shows nothing, and PageChanged still fires with a
                // null NewPage.
                _contentControl.Content = null;
            }

            // Raise page changed event
            PageChanged?.Invoke(this, new WizardPageChangedEventArgs(oldPage, newPage));
        }

        /// <summary>
        /// Example with 3 pages at index 1: back and next are allowed, and finish is not. At index
        /// 2, next is false and finish is true if page 2 is valid. With no pages and index -1, next
        /// evaluates -1 &lt; -1, which is false.
        /// </summary>
        private void UpdateNavigationState()
        {
            CanGoPrevious = CurrentPageIndex > 0;
            CanGoNext = CurrentPageIndex < Pages.Count - 1;
            CanFinish = Pages.Count > 0 && CurrentPageIndex == Pages.Count - 1;

            // If current page is invalid, disable navigation
            if (CurrentPageIndex >= 0 && CurrentPageIndex < Pages.Count)
            {
                var currentPage = Pages[CurrentPageIndex];
                // An invalid current page blocks going forward and finishing, but never going
                // back.
                CanGoNext = CanGoNext && currentPage.IsValid;
                CanFinish = CanFinish && currentPage.IsValid;
            }
        }
    }

    /// <summary>
    /// IsValid defaults to true, so a page that never sets it never blocks navigation.
    /// </summary>
    public class WizardPage : ContentControl
    {
        private string _title;
        private bool _isValid = true;

        public static readonly DirectProperty<WizardPage, string> TitleProperty =
            AvaloniaProperty.RegisterDirect<WizardPage, string>(
                nameof(Title),
                o => o.Title,
                (o, v) => o.Title = v);

        public static readonly DirectProperty<WizardPage, bool> IsValidProperty =
            AvaloniaProperty.RegisterDirect<WizardPage, bool>(
                nameof(IsValid),
                o => o.IsValid,
                (o, v) => o.IsValid = v);

        public string Title
        {
            get => _title;
            set => SetAndRaise(TitleProperty, ref _title, value);
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetAndRaise(IsValidProperty, ref _isValid, value);
        }

        public WizardPage()
        {
        }
    }

    /// <summary>
    /// Carries the pages shown before and after a change; either may be null.
    /// </summary>
    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPage OldPage { get; }
        public WizardPage NewPage { get; }

        public WizardPageChangedEventArgs(WizardPage oldPage, WizardPage newPage)
        {
            OldPage = oldPage;
            NewPage = newPage;
        }
    }
}
