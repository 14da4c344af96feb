// Stand-in for the MaterialDesignThemes control library: icons, hints, slides and dialogs,
// working but plainly drawn.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only these kinds exist here. This is a small subset of the MaterialDesignThemes enum, which
    /// holds thousands of icon kinds.
    /// </summary>
    public enum PackIconKind
    {
        AlertCircle, ArrowLeft, ArrowRight, Check, ChevronLeft, ChevronRight, Close, Cog, Compass, Earth, Heart, History, Home,
        Import, Lock, Logout, Magnify, MusicNote, Pause, Play, PlaylistMusic, PlaylistPlus, Repeat, RepeatOff, Shuffle,
        ShuffleDisabled, SkipNext, SkipPrevious, Upload, ViewGrid, VolumeHigh, VolumeOff, WindowClose, WindowMaximize, WindowMinimize
    }

    /// <summary>An icon, drawn as a text sign of its kind.</summary>
    public class PackIcon : Control
    {
        /// <summary>
        /// Each kind is shown as a text character from this table. MaterialDesignThemes' PackIcon
        /// instead draws each icon from vector path data.
        /// </summary>
        private static readonly Dictionary<PackIconKind, string> Signs = new Dictionary<PackIconKind, string>
        {
            [PackIconKind.AlertCircle] = "!", [PackIconKind.ArrowLeft] = "←", [PackIconKind.ArrowRight] = "→", [PackIconKind.Check] = "✓",
            [PackIconKind.ChevronLeft] = "‹", [PackIconKind.ChevronRight] = "›", [PackIconKind.Close] = "✕", [PackIconKind.Cog] = "⚙",
            [PackIconKind.Compass] = "◎", [PackIconKind.Earth] = "◍", [PackIconKind.Heart] = "♥", [PackIconKind.History] = "↺",
            [PackIconKind.Home] = "⌂", [PackIconKind.Import] = "⇩", [PackIconKind.Lock] = "🔒", [PackIconKind.Logout] = "⇥",
            [PackIconKind.Magnify] = "⌕", [PackIconKind.MusicNote] = "♪", [PackIconKind.Pause] = "❚❚", [PackIconKind.Play] = "▶",
            [PackIconKind.PlaylistMusic] = "☰", [PackIconKind.PlaylistPlus] = "☰+", [PackIconKind.Repeat] = "⟳", [PackIconKind.RepeatOff] = "⟳̸",
            [PackIconKind.Shuffle] = "⤮", [PackIconKind.ShuffleDisabled] = "⤮̸", [PackIconKind.SkipNext] = "⏭", [PackIconKind.SkipPrevious] = "⏮",
            [PackIconKind.Upload] = "⇧", [PackIconKind.ViewGrid] = "▦", [PackIconKind.VolumeHigh] = "🔊", [PackIconKind.VolumeOff] = "🔇",
            [PackIconKind.WindowClose] = "✕", [PackIconKind.WindowMaximize] = "□", [PackIconKind.WindowMinimize] = "_",
        };

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.AlertCircle, (d, e) => d.SetValue(SignPropertyKey, Signs[(PackIconKind)e.NewValue])));

        private static readonly DependencyPropertyKey SignPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Sign), typeof(string), typeof(PackIcon),
            new PropertyMetadata(Signs[PackIconKind.AlertCircle]));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public string Sign => (string)GetValue(SignPropertyKey.DependencyProperty);
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    /// <summary>Shows one slide at a time; the two commands move between the slides.</summary>
    public class Transitioner : Selector
    {
        public static readonly RoutedCommand MoveNextCommand = new RoutedCommand();
        public static readonly RoutedCommand MovePreviousCommand = new RoutedCommand();

        static Transitioner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Transitioner), new FrameworkPropertyMetadata(typeof(Transitioner)));
        }

        public Transitioner()
        {
            CommandBindings.Add(new CommandBinding(MoveNextCommand, (s, e) => SelectedIndex = System.Math.Min(SelectedIndex + 1, Items.Count - 1)));
            CommandBindings.Add(new CommandBinding(MovePreviousCommand, (s, e) => SelectedIndex = System.Math.Max(SelectedIndex - 1, 0)));
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TransitionerSlide;

        protected override DependencyObject GetContainerForItemOverride() => new TransitionerSlide();
    }

    /// <summary>
    /// This slide is empty and has no opening effects. In MaterialDesignThemes, a TransitionerSlide
    /// plays transition animations.
    /// </summary>
    public class TransitionerSlide : ContentControl
    {
    }

    /// <summary>Shows its dialog content over its own content while it is open.</summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));
        public static readonly DependencyProperty CloseOnClickAwayProperty = DependencyProperty.Register(nameof(CloseOnClickAway), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            // The command parameter is ignored here. MaterialDesignThemes shows content passed
            // with OpenDialogCommand as the dialog.
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (s, e) => IsOpen = true));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => IsOpen = false));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public bool CloseOnClickAway
        {
            get => (bool)GetValue(CloseOnClickAwayProperty);
            set => SetValue(CloseOnClickAwayProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Overlay") is UIElement overlay)
                overlay.MouseLeftButtonDown += (s, e) =>
                {
                    if (CloseOnClickAway && e.OriginalSource == overlay)
                        IsOpen = false;
                };
        }
    }
}
