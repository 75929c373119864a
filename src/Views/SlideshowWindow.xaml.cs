/*
 * Drives a slideshow window from the keyboard, the mouse and the SlideshowViewModel held in
 * DataContext. Fixed keys and the user's key bindings both lead to view-model commands or to
 * ToggleFullScreen and Close. Mouse movement shows the controls and restarts a timer that hides
 * them again. A left click either pages through images or, when zoomed past 1.0, starts a drag
 * that pans the image through ImageTranslateTransform; the press, move and release handlers share
 * _isPanning and _lastPanPoint for this. Full-screen state is kept in step both ways between the
 * window and IsFullScreen, and each new image resets the pan and may fade in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Rando.ViewModels;
using System;
using System.Linq;
using Rando.Models;
using Rando.Controls;

namespace Rando.Views;

public partial class SlideshowWindow : Window
{
    /// <summary>
    /// Created once in the constructor. Its interval is read from Settings at that moment, so later
    /// changes to ControlHideDelay don't alter it.
    /// </summary>
    private DispatcherTimer _hideControlsTimer;
    
    /// <summary>
    /// Casts on every read. It yields null when DataContext is null and throws when DataContext
    /// holds another type.
    /// </summary>
    private SlideshowViewModel ViewModel => (SlideshowViewModel)DataContext;
    
    public SlideshowWindow()
    {
        InitializeComponent();
        // This reads ViewModel.Settings, so DataContext must already hold a SlideshowViewModel
        // once InitializeComponent returns.
        SetupControlHideTimer();
    }
    
    private void SetupControlHideTimer()
    {
        _hideControlsTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(ViewModel.Settings.ControlHideDelay)
        };
        
        // Fires once per idle period: the tick stops the timer, and Window_MouseMove restarts it,
        // so controls hide ControlHideDelay seconds after the last mouse movement.
        _hideControlsTimer.Tick += (s, e) =>
        {
            if (ViewModel != null)
            {
                ViewModel.ShowControls = false;
            }
            _hideControlsTimer.Stop();
        };
    }
    
    /// <summary>
    /// The fixed keys are matched first, so a user binding on one of those keys is never consulted.
    /// A key pressed with Alt arrives as Key.System, so it always falls to the default branch.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        var viewModel = ViewModel;
        if (viewModel == null) return;

        switch (e.Key)
        {
            case Key.Escape:
                Close();
                break;
                
            case Key.Space:
                viewModel.TogglePlayPauseCommand.Execute(null);
                break;
                
            case Key.Right:
                viewModel.NextImageCommand.Execute(null);
                break;
                
            case Key.Left:
                viewModel.PreviousImageCommand.Execute(null);
                break;
                
            case Key.F:
            case Key.F11:
                // Plain or Ctrl toggles full screen; combinations with Shift or Alt do nothing.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None || e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    ToggleFullScreen();
                }
                break;
                
            case Key.Add:
            case Key.OemPlus:
                // Check Ctrl modifier for zoom in
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    viewModel.ZoomInCommand.Execute(null);
                }
                // Non-Ctrl Plus changes duration
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.IncreaseDurationCommand.Execute(null);
                }
                break;
                
            case Key.Subtract:
            case Key.OemMinus:
                // Check Ctrl modifier for zoom out
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    viewModel.ZoomOutCommand.Execute(null);
                }
                // Non-Ctrl Minus changes duration
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.DecreaseDurationCommand.Execute(null);
                }
                break;
                
            case Key.R:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.ToggleSortModeCommand.Execute(null);
                }
                break;
                
            case Key.D0:
            case Key.NumPad0:
                // Only reset zoom for 0 if Ctrl is pressed
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    viewModel.ResetZoomCommand.Execute(null);
                }
                break;
                
            // Transition toggle - "T" key
            case Key.T:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.ToggleTransitionsCommand.Execute(null);
                }
                break;
                
            // Jump to first slide
            case Key.Home:
                // Set directly rather than through a command; with no images this still writes 0.
                viewModel.CurrentIndex = 0;
                break;
                
            // Jump to last slide
            case Key.End:
                // Keeps Count - 1 from becoming -1 when the list is empty.
                if (viewModel.Images.Any())
                {
                    viewModel.CurrentIndex = viewModel.Images.Count - 1;
                }
                break;
                
            // Jump 10 slides back
            case Key.PageUp:
                // Clamped at the first slide: from index 4, 4 - 10 = -6 becomes 0.
                viewModel.CurrentIndex = Math.Max(0, viewModel.CurrentIndex - 10);
                break;
                
            // Jump 10 slides forward
            case Key.PageDown:
                if (viewModel.Images.Any())
                {
                    // With 25 images at index 20, 20 + 10 = 30 is clamped to 24, the last index.
                    viewModel.CurrentIndex = Math.Min(viewModel.Images.Count - 1, viewModel.CurrentIndex + 10);
                }
                break;
                
            // Reshuffle
            case Key.S:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.ReshuffleImagesCommand?.Execute(null);
                }
                break;
                
            // Toggle timer display
            case Key.H:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.ShowTimer = !viewModel.ShowTimer;
                }
                break;
                
            // Cycle image scaling
            case Key.I:
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    viewModel.CycleImageScalingCommand?.Execute(null);
                }
                break;

            // Any other key runs the action bound to it, with the modifiers held, in Preferences.
            default:
                // With Alt held the key arrives as Key.System and the real key is in SystemKey. A
                // shortcut cleared to None matches no key.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                // When nothing matches, FirstOrDefault over key-value pairs returns a default pair
                // whose Value is null, and the next check relies on that. If several actions are
                // bound to the same chord, only the first one found runs. Modifiers must match
                // exactly, so a Ctrl binding does not fire for Ctrl+Shift.
                var bound = viewModel.Settings.KeyBindings.FirstOrDefault(kvp => key != Key.None &&
                    kvp.Value.Key == key && kvp.Value.Modifiers == e.KeyboardDevice.Modifiers);
                if (bound.Value != null)
                {
                    RunAction(bound.Key, viewModel);
                }
                break;
        }
        
        // Every key is marked handled, including keys that neither a case nor a binding matches.
        e.Handled = true;
    }

    /// <summary>
    /// Runs what the action's fixed key in Window_KeyDown runs.
    /// </summary>
    private void RunAction(SlideshowAction action, SlideshowViewModel viewModel)
    {
        // An action without a case here does nothing.
        switch (action)
        {
            case SlideshowAction.ToggleFullScreen: ToggleFullScreen(); break;
            case SlideshowAction.StartStop: viewModel.TogglePlayPauseCommand.Execute(null); break;
            case SlideshowAction.NextImage: viewModel.NextImageCommand.Execute(null); break;
            case SlideshowAction.PreviousImage: viewModel.PreviousImageCommand.Execute(null); break;
            case SlideshowAction.IncreaseInterval: viewModel.IncreaseDurationCommand.Execute(null); break;
            case SlideshowAction.DecreaseInterval: viewModel.DecreaseDurationCommand.Execute(null); break;
            case SlideshowAction.ToggleSortMode: viewModel.ToggleSortModeCommand.Execute(null); break;
            case SlideshowAction.ToggleTransitions: viewModel.ToggleTransitionsCommand.Execute(null); break;
            case SlideshowAction.ZoomIn: viewModel.ZoomInCommand.Execute(null); break;
            case SlideshowAction.ZoomOut: viewModel.ZoomOutCommand.Execute(null); break;
            case SlideshowAction.ResetZoom: viewModel.ResetZoomCommand.Execute(null); break;
            case SlideshowAction.Exit: Close(); break;
        }
    }
    
    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.ShowControls = true;
            // Stop then Start restarts the interval from zero on each movement.
            _hideControlsTimer?.Stop();
            _hideControlsTimer?.Start();
        }
    }
    
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Only use DragMove when window is NOT in fullscreen mode
        if (this.WindowState != WindowState.Maximized && e.LeftButton == MouseButtonState.Pressed)
        {
            // DragMove runs only while the left button is down, and any exception it throws is
            // swallowed. Maximized covers full screen and also a window maximized in any other
            // way.
            try
            {
                this.DragMove();
            }
            catch
            {
                // Ignore any exceptions during drag operation
            }
        }
    }
    
    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    
    private void FullscreenButton_Click(object sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
    }
    
    /// <summary>
    /// Full screen is taken to be the Maximized state. Entering removes the border before
    /// maximizing; leaving restores the normal state before the border. IsFullScreen is set last,
    /// so when its change reaches the handler added in OnInitialized, the window already matches
    /// and that handler changes nothing.
    /// </summary>
    private void ToggleFullScreen()
    {
        if (this.WindowState == WindowState.Maximized)
        {
            this.WindowState = WindowState.Normal;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            ViewModel.IsFullScreen = false;
        }
        else
        {
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            ViewModel.IsFullScreen = true;
        }
    }
    
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        
        // Subscribes only if DataContext is already set here. The handler applies IsFullScreen
        // changes made through the view model, and skips them when the window already matches;
        // it also resets the pan and runs the fade for each new image.
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == nameof(ViewModel.IsFullScreen))
                {
                    if (ViewModel.IsFullScreen && this.WindowState != WindowState.Maximized)
                    {
                        this.WindowStyle = WindowStyle.None;
                        this.WindowState = WindowState.Maximized;
                    }
                    else if (!ViewModel.IsFullScreen && this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                        this.WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                }
                else if (args.PropertyName == nameof(ViewModel.CurrentImageSource))
                {
                    // Each new image starts unpanned, and fades in while transitions are on.
                    ImageTranslateTransform.X = 0;
                    ImageTranslateTransform.Y = 0;
                    if (ViewModel.Settings.EnableTransitions)
                    {
                        // Each new image starts a fresh 0-to-1 animation on Opacity that replaces
                        // any fade still running and lasts TransitionDuration seconds. With
                        // transitions off, Opacity is left as it is.
                        MainImage.BeginAnimation(OpacityProperty,
                            new DoubleAnimation(0, 1, TimeSpan.FromSeconds(ViewModel.Settings.TransitionDuration)));
                    }
                }
            };
        }
    }
    
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Stops the hide timer, then runs the view model's stop command. The command is skipped if
        // either ViewModel or the command is null.
        _hideControlsTimer?.Stop();
        ViewModel?.StopSlideshowCommand?.Execute(null);
    }
    
    private void MainImage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel?.CurrentImage != null)
        {
            // A new menu is built on each right click, for the current image. The event is marked
            // handled only when a menu opens.
            var contextMenu = SharedContextMenu.CreateImageContextMenu(
                ViewModel.CurrentImage, 
                null, 
                ViewModel);
            contextMenu.IsOpen = true;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Both are set together on a left press while zoomed past 1.0 and cleared together on release.
    /// The move handler pans only while both are set.
    /// </summary>
    private Point? _lastPanPoint;
    private bool _isPanning;

    private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (ViewModel == null) return;
        
        // Mouse wheel for zooming (with Ctrl key) OR when zoom is active
        if (Keyboard.Modifiers == ModifierKeys.Control || ViewModel.ZoomLevel != 1.0)
        {
            // Any delta above zero zooms in, and zero or below zooms out. While zoom is off 1.0
            // the wheel zooms even without Ctrl. It is then marked handled, so it doesn't scroll.
            if (e.Delta > 0)
            {
                ViewModel.ZoomInCommand.Execute(null);
            }
            else
            {
                ViewModel.ZoomOutCommand.Execute(null);
            }
            e.Handled = true;
        }
    }
    
    private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel == null) return;
        
        // Positions are taken relative to the grid, so any other sender is ignored. A zoom below
        // 1.0 matches neither branch, and a click then neither pans nor navigates.
        var grid = sender as Grid;
        if (grid == null) return;
        
        // If zoomed in, pan the image
        if (ViewModel.ZoomLevel > 1.0)
        {
            _lastPanPoint = e.GetPosition(grid);
            _isPanning = true;
            // Capturing the mouse keeps move and release events coming to this grid while the
            // pointer is outside it.
            grid.CaptureMouse();
            e.Handled = true;
        }
        // Otherwise navigate slides
        else if (ViewModel.ZoomLevel == 1.0)
        {
            var clickPoint = e.GetPosition(grid);
            double gridWidth = grid.ActualWidth;
            // Gives the click position as a fraction of the width. On an 800-wide grid, x = 300
            // gives 0.375 (previous), x = 400 gives 0.5 (middle, nothing), and x = 500 gives 0.625
            // (next). Middle clicks stay unhandled.
            double relativeX = clickPoint.X / gridWidth;
            
            // Narrower zones: 45% left, 45% right, 10% middle (no navigation)
            if (relativeX < 0.45)
            {
                ViewModel.PreviousImageCommand.Execute(null);
                e.Handled = true;
            }
            else if (relativeX > 0.55)
            {
                ViewModel.NextImageCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
    
    private void ScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Only a press that started a pan ends one; any other release passes through unhandled.
        if (_isPanning)
        {
            _isPanning = false;
            _lastPanPoint = null;
            (sender as Grid)?.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
    
    private void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (_isPanning && _lastPanPoint.HasValue)
        {
            var grid = sender as Grid;
            if (grid == null) return;
            
            var currentPoint = e.GetPosition(grid);
            // Each delta is measured from the previous move, not from the press, so the image
            // follows the pointer step by step. Moving from (100, 100) to (110, 95) shifts it 10
            // right and 5 up.
            var deltaX = currentPoint.X - _lastPanPoint.Value.X;
            var deltaY = currentPoint.Y - _lastPanPoint.Value.Y;
            
            ImageTranslateTransform.X += deltaX;
            ImageTranslateTransform.Y += deltaY;
            
            _lastPanPoint = currentPoint;
            e.Handled = true;
        }
    }
}
