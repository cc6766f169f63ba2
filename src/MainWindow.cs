/*
 * Builds the main window's whole interface in code: a header with two tabs, a footer, and four
 * views (idle, scanning, results, privacy) stacked in one grid inside a scroll viewer. The
 * constructor runs the four view builders first, because they assign the view fields it then
 * places in the host grid, and only then builds the header and calls SwitchTab, which reads fields
 * from all of them. The builders keep handles to text blocks, borders, panels and the log box in
 * fields, so other code can fill them after a scan; until then they show placeholder text. Every
 * button is a Border with mouse handlers, so hover colours are swapped by hand in MouseEnter and
 * MouseLeave, and _isCopiedState decides whether the copy button's hover may change its
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Management;

namespace JalteRo
{
    public partial class MainWindow
    {
        // One dark palette. The five status colours are the same RGB that the builders use for
        // their translucent twins (alpha 20 to 70), so the brushes and the tints must move together.
        private readonly SolidColorBrush _colorOk = new SolidColorBrush(Color.FromRgb(63, 185, 80));
        /// <summary>
        /// Warning amber; the results banner is built with this RGB at alpha 20, 50 and 60, so it
        /// starts in a warning look before any result is known.
        /// </summary>
        private readonly SolidColorBrush _colorWarn = new SolidColorBrush(Color.FromRgb(210, 153, 34));
        private readonly SolidColorBrush _colorDegraded = new SolidColorBrush(Color.FromRgb(219, 109, 40));
        /// <summary>
        /// Critical red, reused in the privacy panel as the cross marks and, at alpha 40, as the
        /// border of the "never touches" card.
        /// </summary>
        private readonly SolidColorBrush _colorCritical = new SolidColorBrush(Color.FromRgb(248, 81, 73));
        private readonly SolidColorBrush _accent = new SolidColorBrush(Color.FromRgb(88, 166, 255));
        /// <summary>
        /// Card fill shared by the header, the result cards, the privacy cards and the raw payload
        /// expander.
        /// </summary>
        private readonly SolidColorBrush _bgCard = new SolidColorBrush(Color.FromRgb(22, 27, 34));
        private readonly SolidColorBrush _bgSubtle = new SolidColorBrush(Color.FromRgb(33, 38, 45));
        /// <summary>
        /// Same RGB as _borderLine, so a hovered subtle button fills with its own border colour and
        /// the outline no longer stands out.
        /// </summary>
        private readonly SolidColorBrush _bgSubtleHover = new SolidColorBrush(Color.FromRgb(48, 54, 61));
        private readonly SolidColorBrush _borderLine = new SolidColorBrush(Color.FromRgb(48, 54, 61));
        private readonly SolidColorBrush _textPrimary = new SolidColorBrush(Color.FromRgb(230, 237, 243));
        private readonly SolidColorBrush _textSecondary = new SolidColorBrush(Color.FromRgb(139, 148, 158));
        private readonly SolidColorBrush _textMuted = new SolidColorBrush(Color.FromRgb(110, 118, 129));
        /// <summary>
        /// Fill of the primary buttons (Start and Copy Report); _accentBtnHover below is the
        /// lighter shade their MouseEnter handlers switch to.
        /// </summary>
        private readonly SolidColorBrush _accentBtn = new SolidColorBrush(Color.FromRgb(31, 111, 235));
        private readonly SolidColorBrush _accentBtnHover = new SolidColorBrush(Color.FromRgb(56, 139, 253));

        // Header tabs and the four views that share the scan area.
        private Border _btnTabScanBorder;
        /// <summary>
        /// The tab Borders come from CreateTab with no background and the text blocks with no
        /// foreground, so neither shows a selected state until one is assigned.
        /// </summary>
        private TextBlock _btnTabScanText;
        private Border _btnTabPrivacyBorder;
        private TextBlock _btnTabPrivacyText;
        /// <summary>
        /// All four view grids are children of the same host grid and cover one another, so which
        /// one the user sees depends only on their Visibility.
        /// </summary>
        private Grid _viewIdle;
        private Grid _viewScanning;
        private Grid _viewResults;
        private Grid _viewPrivacy;

        // Scanning view: progress and the live log.
        private TextBlock _scanStatusText;
        /// <summary>
        /// Its range is set to 0 to 100, so any value written to it is read as a percentage.
        /// </summary>
        private ProgressBar _scanProgressBar;
        private TextBlock _scanPctText;
        /// <summary>
        /// Read-only, wrapping monospace box of fixed height that scrolls on its own instead of
        /// growing the page.
        /// </summary>
        private TextBox _logTerminal;

        // Results view handles, written by PopulateResults.
        private Border _alertCard;
        private Border _alertIconBox;
        private TextBlock _alertIconText;
        private TextBlock _alertHeading;
        private TextBlock _alertDesc;
        /// <summary>
        /// The badge has no background and its text block no text at build time, so it stays
        /// invisible until both are set.
        /// </summary>
        private Border _scoreBadge;
        private TextBlock _scoreBadgeText;
        private Border _sysInfoCard;
        private TextBlock _sysInfoText;
        private TextBlock _osInfoText;
        private TextBlock _cpuTitle;
        private TextBlock _cpuSub;
        private TextBlock _gpuTitle;
        private TextBlock _gpuSub;
        private TextBlock _ramTitle;
        private TextBlock _ramSub;
        private TextBlock _storageTitle;
        private TextBlock _storageSub;
        private StackPanel _disksContainer;
        private StackPanel _eventMetricsPanel;
        private StackPanel _proofContainer;
        private StackPanel _qrContainer;
        /// <summary>
        /// Built collapsed; it only appears once some other code sets its Visibility.
        /// </summary>
        private Border _btnMemTest;
        private TextBlock _btnMemTestText;
        private Border _btnCopyReport;
        /// <summary>
        /// Kept in a field, unlike the icons of the other two action buttons, so its look can be
        /// changed after the window is built.
        /// </summary>
        private Path _btnCopyIcon;
        private TextBlock _btnCopyText;
        /// <summary>
        /// Read-only so the user can select and copy from it but not edit it.
        /// </summary>
        private TextBox _rawPayloadPreview;

        // Scan and copy state.
        private HardwareReport _latestReport;
        private bool _isScanning;
        /// <summary>
        /// While true, the copy button's hover handlers leave its background alone, so whatever
        /// brush marks the copied state is not replaced when the mouse moves over or off the
        /// button.
        /// </summary>
        private bool _isCopiedState;
        private System.Windows.Threading.DispatcherTimer _copyResetTimer;

        public MainWindow()
        {
            Title = "JalteRo Hardware Diagnosis";
            // A MinHeight of 520 is smaller than the scanning view alone (its 420-pixel log plus
            // the status row and the progress bar, with margins), so at small sizes the
            // ScrollViewer below carries the overflow.
            Width = 620;
            Height = 860;
            MinWidth = 480;
            MinHeight = 520;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(13, 17, 23));
            FontFamily = new FontFamily("Segoe UI");

            // These four calls must come before the view host is filled: they are what assign
            // _viewIdle, _viewScanning, _viewResults and _viewPrivacy, and adding a null element
            // to a panel's child collection throws. The brushes they use are field initializers,
            // so they already exist when the constructor body runs.
            BuildIdleView();
            BuildScanningView();
            BuildResultsView();
            BuildPrivacyView();

            // The four views overlap in one grid and only one is visible at a time; the results
            // view has no scrolling of its own, so the ScrollViewer around them provides it.
            var viewHost = new Grid { Margin = new Thickness(16, 14, 16, 14) };
            viewHost.Children.Add(_viewIdle);
            viewHost.Children.Add(_viewScanning);
            viewHost.Children.Add(_viewResults);
            viewHost.Children.Add(_viewPrivacy);
            // Auto shows the scroll bar only when the visible view is taller than the space
            // between header and footer.
            var scroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = viewHost };

            var root = new DockPanel();
            UIElement header = CreateHeader();
            // Header and footer are docked before the scroller is added, so the scroller is the
            // last child and takes the fill.
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            UIElement footer = CreateStatusFooter();
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);
            // The last child fills what the header and footer leave.
            root.Children.Add(scroller);
            Content = root;

            // SwitchTab reads the tab fields set by CreateHeader and the view fields set by the
            // builders, so it has to stay after all of them.
            SwitchTab(true);
        }

        // ==========================================================
        // 1. SCAN RESULTS PANEL
        // ==========================================================
        private void BuildResultsView()
        {
            // Starts collapsed; the children of diagStack below appear top to bottom in the order
            // they are added: banner, score badge, system card, 2x2 hardware grid, disk list,
            // event list, proof list, QR area, memory test button, action row and raw payload
            // expander.
            _viewResults = new Grid { Visibility = Visibility.Collapsed };

            StackPanel diagStack = new StackPanel();

            // --- TOP DYNAMIC CLASSIFICATION BANNER ---
            _alertCard = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 210, 153, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 210, 153, 34)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 0, 14)
            };

            // The Auto column sizes to the 24-pixel icon plus its 10-pixel right margin (34
            // pixels); the star column gives all remaining width to the heading and the wrapping
            // description.
            var alertGrid = new Grid();
            alertGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            alertGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // VerticalAlignment Top keeps the icon level with the heading when the description
            // wraps onto several lines.
            _alertIconBox = new Border
            {
                Width = 24, Height = 24,
                Background = new SolidColorBrush(Color.FromArgb(50, 210, 153, 34)),
                CornerRadius = new CornerRadius(7),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            // The "!" glyph is centred in the 24 by 24 box; its amber matches the starting banner
            // tint.
            _alertIconText = new TextBlock
            {
                Text = "!", FontSize = 12, FontWeight = FontWeights.Bold,
                Foreground = _colorWarn,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _alertIconBox.Child = _alertIconText;
            alertGrid.Children.Add(_alertIconBox);
            Grid.SetColumn(_alertIconBox, 0);

            var textPanel = new StackPanel();
            _alertHeading = new TextBlock
            {
                Text = "Diagnostic Analysis", FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = _colorWarn, Margin = new Thickness(0, 0, 0, 4)
            };
            // The description wraps and uses a fixed 16-pixel line height, so long text grows the
            // banner downward instead of widening it.
            _alertDesc = new TextBlock
            {
                Text = "Analyzing hardware telemetry...", FontSize = 11.5, Foreground = _textSecondary,
                TextWrapping = TextWrapping.Wrap, LineHeight = 16
            };
            textPanel.Children.Add(_alertHeading);
            textPanel.Children.Add(_alertDesc);
            alertGrid.Children.Add(textPanel);
            Grid.SetColumn(textPanel, 1);

            _alertCard.Child = alertGrid;
            diagStack.Children.Add(_alertCard);

            // HorizontalAlignment Left lets the badge size its width to the text and its 14-pixel
            // side padding instead of stretching across the page; the height stays 38.
            _scoreBadge = new Border
            {
                Height = 38, CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 0, 14, 0), Margin = new Thickness(0, 0, 0, 12),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            _scoreBadgeText = new TextBlock
            {
                FontSize = 13, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            _scoreBadge.Child = _scoreBadgeText;
            diagStack.Children.Add(_scoreBadge);

            // Thin card holding two lines: the first at 11.5 semibold, the second at 10.5 in
            // secondary colour below it.
            _sysInfoCard = new Border
            {
                Background = _bgCard, BorderBrush = _borderLine, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 9, 14, 9),
                Margin = new Thickness(0, 0, 0, 12)
            };
            var sysInfoStack = new StackPanel();
            _sysInfoText = new TextBlock { Text = "Motherboard & Firmware", FontSize = 11.5, FontWeight = FontWeights.SemiBold, Foreground = _textPrimary };
            _osInfoText = new TextBlock { Text = "Operating System", FontSize = 10.5, Foreground = _textSecondary, Margin = new Thickness(0, 2, 0, 0) };
            sysInfoStack.Children.Add(_sysInfoText);
            sysInfoStack.Children.Add(_osInfoText);
            _sysInfoCard.Child = sysInfoStack;
            diagStack.Children.Add(_sysInfoCard);

            // Two equal star columns split the width in half; the two Auto rows size to the taller
            // card in each row.
            var matrixGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            matrixGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            matrixGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            matrixGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            matrixGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Titles are cut with an ellipsis when longer than half the width, so a long model
            // name never wraps or pushes the card wider; the sub lines below have no trimming.
            _cpuTitle = new TextBlock { Text = "Loading...", FontWeight = FontWeights.Bold, FontSize = 12, Foreground = _textPrimary, TextTrimming = TextTrimming.CharacterEllipsis };
            // The CPU, RAM and storage sub lines start in the OK green, while the GPU sub line
            // starts in secondary grey.
            _cpuSub = new TextBlock { Text = "Querying...", FontWeight = FontWeights.Medium, FontSize = 10.5, Foreground = _colorOk, Margin = new Thickness(0, 2, 0, 0) };

            _gpuTitle = new TextBlock { Text = "Loading...", FontWeight = FontWeights.Bold, FontSize = 12, Foreground = _textPrimary, TextTrimming = TextTrimming.CharacterEllipsis };
            _gpuSub = new TextBlock { Text = "Querying...", FontWeight = FontWeights.Medium, FontSize = 10.5, Foreground = _textSecondary, Margin = new Thickness(0, 2, 0, 0) };

            _ramTitle = new TextBlock { Text = "Loading...", FontWeight = FontWeights.Bold, FontSize = 12, Foreground = _textPrimary, TextTrimming = TextTrimming.CharacterEllipsis };
            _ramSub = new TextBlock { Text = "Querying...", FontWeight = FontWeights.Medium, FontSize = 10.5, Foreground = _colorOk, Margin = new Thickness(0, 2, 0, 0) };

            _storageTitle = new TextBlock { Text = "Loading...", FontWeight = FontWeights.Bold, FontSize = 12, Foreground = _textPrimary, TextTrimming = TextTrimming.CharacterEllipsis };
            _storageSub = new TextBlock { Text = "Querying...", FontWeight = FontWeights.Medium, FontSize = 10.5, Foreground = _colorOk, Margin = new Thickness(0, 2, 0, 0) };

            // Arguments are column then row: CPU top left (0,0), GPU top right (1,0), memory
            // bottom left (0,1), storage bottom right (1,1).
            matrixGrid.Children.Add(CreateMatrixCard("CPU / PROCESSOR", _cpuTitle, _cpuSub, 0, 0));
            matrixGrid.Children.Add(CreateMatrixCard("GPU / GRAPHICS", _gpuTitle, _gpuSub, 1, 0));
            matrixGrid.Children.Add(CreateMatrixCard("SYSTEM MEMORY", _ramTitle, _ramSub, 0, 1));
            matrixGrid.Children.Add(CreateMatrixCard("STORAGE HEALTH", _storageTitle, _storageSub, 1, 1));

            diagStack.Children.Add(matrixGrid);

            var diskHeader = new TextBlock { Text = "PHYSICAL STORAGE & PARTITION AUDIT", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = _textMuted, Margin = new Thickness(2, 0, 0, 6) };
            diagStack.Children.Add(diskHeader);

            // Starts empty; each of the disk, event, proof and QR panels below is an empty
            // StackPanel whose 14-pixel bottom margin stays even while it has no rows.
            _disksContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            diagStack.Children.Add(_disksContainer);

            var eventHeader = new TextBlock { Text = "WINDOWS EVENT LOG HARDWARE AUDIT (7 DAYS)", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = _textMuted, Margin = new Thickness(2, 0, 0, 6) };
            diagStack.Children.Add(eventHeader);

            _eventMetricsPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            diagStack.Children.Add(_eventMetricsPanel);

            var logHeader = new TextBlock { Text = "WINDOWS KERNEL & EVENT LOG VERIFICATION PROOF", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = _textMuted, Margin = new Thickness(2, 0, 0, 6) };
            diagStack.Children.Add(logHeader);

            _proofContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            diagStack.Children.Add(_proofContainer);

            // QR CODE CONTAINER
            _qrContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            diagStack.Children.Add(_qrContainer);

            // Built like the action buttons, but with the subtle fill and a border, and amber text
            // instead of white.
            _btnMemTest = new Border
            {
                Height = 46,
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(11),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 12)
            };
            _btnMemTestText = new TextBlock
            {
                Text = "Schedule Memory Diagnostic on Next Reboot",
                FontSize = 12, FontWeight = FontWeights.SemiBold,
                Foreground = _colorWarn,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _btnMemTest.Child = _btnMemTestText;
            _btnMemTest.MouseEnter += (s, e) => { _btnMemTest.Background = _bgSubtleHover; };
            _btnMemTest.MouseLeave += (s, e) => { _btnMemTest.Background = _bgSubtle; };
            // The action fires on mouse press, not on release, and without any confirmation step
            // in this handler.
            _btnMemTest.MouseLeftButtonDown += (s, e) => { ScheduleMemoryDiagnostic(); };
            _btnMemTest.Visibility = Visibility.Collapsed;
            diagStack.Children.Add(_btnMemTest);

            // Star widths 2:1:1 give the copy button half the row and the other two a quarter
            // each; on a 560-pixel row that is 280, 140 and 140 pixels before the 6-pixel right
            // margins on the first two.
            var actionGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            _btnCopyReport = new Border
            {
                Height = 46,
                Background = _accentBtn,
                CornerRadius = new CornerRadius(11),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Both hover handlers check _isCopiedState first, so while the copied state is on,
            // mouse movement leaves the background as it is.
            _btnCopyReport.MouseEnter += (s, e) => { if (!_isCopiedState) _btnCopyReport.Background = _accentBtnHover; };
            _btnCopyReport.MouseLeave += (s, e) => { if (!_isCopiedState) _btnCopyReport.Background = _accentBtn; };
            _btnCopyReport.MouseLeftButtonDown += (s, e) => { CopyReportToClipboard(); };

            var copyBtnStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The geometry is parsed once here; Stretch Uniform scales it into the 14 by 14 box
            // without distortion, and the transparent fill means only the 1.6-pixel stroke is
            // drawn.
            _btnCopyIcon = new Path
            {
                Stroke = Brushes.White, StrokeThickness = 1.6,
                Fill = Brushes.Transparent, Width = 14, Height = 14,
                Stretch = Stretch.Uniform,
                Data = System.Windows.Media.Geometry.Parse("M8 5H6a2 2 0 00-2 2v12a2 2 0 002 2h10a2 2 0 002-2v-1M8 5a2 2 0 002 2h2a2 2 0 002-2M8 5a2 2 0 012-2h2a2 2 0 012 2m0 0h2a2 2 0 012 2v3m2 4H10m0 0l3-3m-3 3l3 3"),
                Margin = new Thickness(0, 0, 7, 0)
            };
            _btnCopyText = new TextBlock
            {
                Text = "Copy Report", FontSize = 12, FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center
            };
            copyBtnStack.Children.Add(_btnCopyIcon);
            copyBtnStack.Children.Add(_btnCopyText);
            _btnCopyReport.Child = copyBtnStack;
            actionGrid.Children.Add(_btnCopyReport);
            Grid.SetColumn(_btnCopyReport, 0);

            // Kept as a local: the hover lambdas capture it, and no other code can reach it after
            // the builder returns.
            var btnOpenAi = new Border
            {
                Height = 46,
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(11),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 6, 0)
            };
            btnOpenAi.MouseEnter += (s, e) => { btnOpenAi.Background = _bgSubtleHover; };
            btnOpenAi.MouseLeave += (s, e) => { btnOpenAi.Background = _bgSubtle; };
            btnOpenAi.MouseLeftButtonDown += (s, e) => { OpenWebAi(); };

            var btnAiStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Drawn in _textPrimary instead of white so it matches the grey button rather than the
            // blue one.
            var btnAiIcon = new Path
            {
                Stroke = _textPrimary, StrokeThickness = 1.6,
                Fill = Brushes.Transparent, Width = 13, Height = 13,
                Stretch = Stretch.Uniform,
                Data = System.Windows.Media.Geometry.Parse("M10 6H6a2 2 0 00-2 2v10a2 2 0 002 2h10a2 2 0 002-2v-4M14 4h6m0 0v6m0-6L10 14"),
                Margin = new Thickness(0, 0, 6, 0)
            };
            var btnAiText = new TextBlock
            {
                Text = "Open Web AI", FontSize = 11.5, FontWeight = FontWeights.SemiBold,
                Foreground = _textPrimary, VerticalAlignment = VerticalAlignment.Center
            };
            btnAiStack.Children.Add(btnAiIcon);
            btnAiStack.Children.Add(btnAiText);
            btnOpenAi.Child = btnAiStack;
            actionGrid.Children.Add(btnOpenAi);
            Grid.SetColumn(btnOpenAi, 1);

            // The last column gets no right margin, so the 6-pixel gaps sit only between the three
            // buttons.
            var btnRescan = new Border
            {
                Height = 46,
                Background = _bgSubtle,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(11),
                Cursor = Cursors.Hand
            };
            // Same hover swap as the other subtle buttons, between _bgSubtle and _bgSubtleHover.
            btnRescan.MouseEnter += (s, e) => { btnRescan.Background = _bgSubtleHover; };
            btnRescan.MouseLeave += (s, e) => { btnRescan.Background = _bgSubtle; };
            // Rescan calls BtnStart_Click straight from the results view, so BtnStart_Click has to
            // cope with the results already on screen from the last scan.
            btnRescan.MouseLeftButtonDown += (s, e) => { BtnStart_Click(s, e); };

            var btnRescanStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var btnRescanIcon = new Path
            {
                Stroke = _textPrimary, StrokeThickness = 1.6,
                Fill = Brushes.Transparent, Width = 13, Height = 13,
                Stretch = Stretch.Uniform,
                Data = System.Windows.Media.Geometry.Parse("M4 4v5h.582m15.356 2A8.001 8.001 0 004.582 9m0 0H9m11 11v-5h-.581m0 0a8.003 8.003 0 01-15.357-2m15.357 2H15"),
                Margin = new Thickness(0, 0, 6, 0)
            };
            var btnRescanText = new TextBlock
            {
                Text = "Re-Scan", FontSize = 11.5, FontWeight = FontWeights.SemiBold,
                Foreground = _textPrimary, VerticalAlignment = VerticalAlignment.Center
            };
            btnRescanStack.Children.Add(btnRescanIcon);
            btnRescanStack.Children.Add(btnRescanText);
            btnRescan.Child = btnRescanStack;
            actionGrid.Children.Add(btnRescan);
            Grid.SetColumn(btnRescan, 2);

            diagStack.Children.Add(actionGrid);

            // An Expander starts collapsed by default, so the preview stays hidden until the user
            // opens the header.
            var expander = new Expander
            {
                Header = new TextBlock { Text = "Preview Raw Clipboard Payload", FontSize = 10.5, Foreground = _textSecondary },
                Background = _bgCard,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6)
            };

            // MaxHeight 160 with an automatic scroll bar keeps a long payload from stretching the
            // page; the text scrolls inside the box instead.
            _rawPayloadPreview = new TextBox
            {
                Background = new SolidColorBrush(Color.FromRgb(3, 7, 18)),
                Foreground = _colorOk,
                BorderThickness = new Thickness(0),
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, SF Mono, monospace"),
                FontSize = 10.5,
                MaxHeight = 160,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            expander.Content = _rawPayloadPreview;
            diagStack.Children.Add(expander);

            _viewResults.Children.Add(diagStack);
        }

        /// <summary>
        /// Builds one labelled card of the hardware grid and returns it with its grid column and
        /// row already set, so the caller only has to add it. A TextBlock can have only one parent,
        /// and adding it a second time throws, so each title and sub block may be passed in only
        /// once. The margin puts 4 pixels on the inner sides only: the card at column 1, row 0 gets
        /// left 4, top 0, right 0, bottom 4, which gives an 8-pixel gutter between cards and flush
        /// outer edges.
        /// </summary>
        private Border CreateMatrixCard(string label, TextBlock titleBlock, TextBlock subBlock, int col, int row)
        {
            var card = new Border
            {
                Background = _bgCard, BorderBrush = _borderLine, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14), Padding = new Thickness(14, 11, 14, 11),
                Margin = new Thickness(col == 0 ? 0 : 4, row == 0 ? 0 : 4, col == 0 ? 4 : 0, row == 0 ? 4 : 0)
            };
            var stack = new StackPanel();
            // The small muted label sits above the caller's title and sub line; only the label is
            // created here.
            stack.Children.Add(new TextBlock { Text = label, FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = _textMuted, Margin = new Thickness(0, 0, 0, 3) });
            stack.Children.Add(titleBlock);
            stack.Children.Add(subBlock);
            card.Child = stack;
            Grid.SetColumn(card, col);
            Grid.SetRow(card, row);
            return card;
        }

        // ==========================================================
        // 2. ZERO DATA COLLECTION PRIVACY PANEL
        // ==========================================================
        private void BuildPrivacyView()
        {
            // Static content only: nothing in this view is stored in a field except the view grid
            // itself, so none of its text can be changed after it is built.
            _viewPrivacy = new Grid { Visibility = Visibility.Collapsed };
            var stack = new StackPanel();

            var shieldCard = new Border
            {
                Background = _bgCard, BorderBrush = _borderLine, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16), Padding = new Thickness(20), Margin = new Thickness(0, 0, 0, 14)
            };
            var shieldStack = new StackPanel();
            // Header of the top card; the wrapping paragraph below uses a 17-pixel line height.
            shieldStack.Children.Add(new TextBlock { Text = "✓ Zero Data Collection Policy", FontSize = 13.5, FontWeight = FontWeights.Bold, Foreground = _colorOk, Margin = new Thickness(0, 0, 0, 6) });
            shieldStack.Children.Add(new TextBlock { Text = "prisano diagnostic scanner runs 100% locally on your computer using public Windows Management Instrumentation (WMI) and the Windows Event Log. No telemetry, personal files, or identifiers are transmitted to any network or cloud.", FontSize = 12, Foreground = _textSecondary, TextWrapping = TextWrapping.Wrap, LineHeight = 17 });
            shieldCard.Child = shieldStack;
            stack.Children.Add(shieldCard);

            // Two equal columns; the inner margins of 4 pixels on each card leave an 8-pixel gap
            // between them.
            var comparisonGrid = new Grid();
            comparisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            comparisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The green border at alpha 40 (about 16% opacity) marks this card as the "reads"
            // side; the card on the right uses the critical red at the same alpha.
            var readBound = new Border { Background = _bgCard, BorderBrush = new SolidColorBrush(Color.FromArgb(40, 63, 185, 80)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), Padding = new Thickness(12), Margin = new Thickness(0, 0, 4, 0) };
            var readStack = new StackPanel();
            readStack.Children.Add(new TextBlock { Text = "What This Tool Reads:", FontWeight = FontWeights.Bold, FontSize = 11.5, Foreground = _colorOk, Margin = new Thickness(0, 0, 0, 6) });
            // Each row is built by CreateBoundItem from a mark, its brush and a label; here every
            // row gets the check mark and the OK green.
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "Processor model & clocks"));
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "Discrete & virtual GPUs"));
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "RAM capacity & modules"));
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "Physical disks & partitions"));
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "Disk bad blocks (Event ID 7)"));
            readStack.Children.Add(CreateBoundItem("✓", _colorOk, "Freeze reboots (Event ID 41)"));
            readBound.Child = readStack;
            comparisonGrid.Children.Add(readBound);
            Grid.SetColumn(readBound, 0);

            var neverBound = new Border { Background = _bgCard, BorderBrush = new SolidColorBrush(Color.FromArgb(40, 248, 81, 73)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), Padding = new Thickness(12), Margin = new Thickness(4, 0, 0, 0) };
            var neverStack = new StackPanel();
            neverStack.Children.Add(new TextBlock { Text = "What It NEVER Touches:", FontWeight = FontWeights.Bold, FontSize = 11.5, Foreground = _colorCritical, Margin = new Thickness(0, 0, 0, 6) });
            // Every row in this column gets the cross mark and the critical red.
            neverStack.Children.Add(CreateBoundItem("✕", _colorCritical, "Zero user files or documents"));
            neverStack.Children.Add(CreateBoundItem("✕", _colorCritical, "Zero browser history or cookies"));
            neverStack.Children.Add(CreateBoundItem("✕", _colorCritical, "Zero passwords or tokens"));
            neverStack.Children.Add(CreateBoundItem("✕", _colorCritical, "Zero webcam or keystrokes"));
            neverStack.Children.Add(CreateBoundItem("✕", _colorCritical, "Zero cloud network uploads"));
            neverBound.Child = neverStack;
            comparisonGrid.Children.Add(neverBound);
            Grid.SetColumn(neverBound, 1);

            stack.Children.Add(comparisonGrid);
            _viewPrivacy.Children.Add(stack);
        }

        // ==========================================================
        // 3. HEADER, IDLE AND SCANNING VIEWS
        // ==========================================================
        private UIElement CreateHeader()
        {
            // Only the bottom border is drawn (thickness 0,0,0,1), giving one divider line between
            // header and views.
            var header = new Border
            {
                Background = _bgCard, BorderBrush = _borderLine, BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(16, 10, 16, 10)
            };
            // The star column lets the title take all free width, which pushes the Auto-sized tab
            // group to the right edge.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var title = new TextBlock { Text = "Hardware Diagnosis", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = _textPrimary, VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(title);
            Grid.SetColumn(title, 0);

            var tabs = new StackPanel { Orientation = Orientation.Horizontal };
            _btnTabScanText = new TextBlock { Text = "Scan", FontSize = 12 };
            _btnTabScanBorder = CreateTab(_btnTabScanText);
            // Like the other buttons, a tab switches on mouse down; SwitchTab sets its colours.
            _btnTabScanBorder.MouseLeftButtonDown += (s, e) => { SwitchTab(true); };
            // Built the same way as the Scan tab, but its handler passes false to SwitchTab.
            _btnTabPrivacyText = new TextBlock { Text = "Privacy", FontSize = 12 };
            _btnTabPrivacyBorder = CreateTab(_btnTabPrivacyText);
            _btnTabPrivacyBorder.MouseLeftButtonDown += (s, e) => { SwitchTab(false); };
            tabs.Children.Add(_btnTabScanBorder);
            tabs.Children.Add(_btnTabPrivacyBorder);
            grid.Children.Add(tabs);
            Grid.SetColumn(tabs, 1);

            header.Child = grid;
            return header;
        }

        /// <summary>
        /// Returns a rounded, padded Border around the given label with a hand cursor and a 4-pixel
        /// left gap. No Background is set, and a Border without a background only takes mouse hits
        /// on its child's text, so clicks on the padding register only once some brush is assigned.
        /// </summary>
        private Border CreateTab(TextBlock label)
        {
            return new Border
            {
                CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 5, 12, 5),
                Margin = new Thickness(4, 0, 0, 0), Cursor = Cursors.Hand, Child = label
            };
        }

        private void BuildIdleView()
        {
            // Idle is the first view on the scan tab and the only one visible at start.
            _viewIdle = new Grid();
            // The 40-pixel top margin drops the intro text and start button down from the header.
            var stack = new StackPanel { Margin = new Thickness(0, 40, 0, 0) };
            stack.Children.Add(new TextBlock { Text = "Local Hardware Diagnosis", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = _textPrimary, HorizontalAlignment = HorizontalAlignment.Center });
            // Wraps and centres within 20-pixel side margins; the 24-pixel bottom margin separates
            // it from the button.
            stack.Children.Add(new TextBlock
            {
                Text = "Reads WMI, the Windows Event Log and SMART health to check CPU, GPU, RAM, disks and recent crashes. Nothing leaves this computer.",
                FontSize = 12, Foreground = _textSecondary, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 8, 20, 24)
            });

            // Fixed 240 by 46 and centred, so the button keeps its size at any window width.
            var btnStart = new Border
            {
                Height = 46, Width = 240, Background = _accentBtn, CornerRadius = new CornerRadius(11),
                Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center
            };
            btnStart.Child = new TextBlock
            {
                Text = "Start Hardware Scan", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            btnStart.MouseEnter += (s, e) => { btnStart.Background = _accentBtnHover; };
            btnStart.MouseLeave += (s, e) => { btnStart.Background = _accentBtn; };
            // Attached as a method group, so BtnStart_Click must keep a signature that fits
            // MouseButtonEventHandler; the Re-Scan lambda passes the same sender and arguments
            // through.
            btnStart.MouseLeftButtonDown += BtnStart_Click;
            stack.Children.Add(btnStart);

            _viewIdle.Children.Add(stack);
        }

        private void BuildScanningView()
        {
            // Shown by BtnStart_Click while a scan runs; ReportProgress and AppendLog write here.
            _viewScanning = new Grid { Visibility = Visibility.Collapsed };
            var stack = new StackPanel();

            // Star column for the status text and an Auto column for the percentage, so the
            // percentage stays fully visible while a long status is cut with an ellipsis.
            var statusRow = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            statusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            statusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _scanStatusText = new TextBlock { Text = "Starting local system scan...", FontSize = 12, Foreground = _textPrimary, TextTrimming = TextTrimming.CharacterEllipsis };
            // Starts at "0%" to match the progress bar's starting value of 0.
            _scanPctText = new TextBlock { Text = "0%", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = _accent, Margin = new Thickness(8, 0, 0, 0) };
            statusRow.Children.Add(_scanStatusText);
            Grid.SetColumn(_scanStatusText, 0);
            statusRow.Children.Add(_scanPctText);
            Grid.SetColumn(_scanPctText, 1);
            stack.Children.Add(statusRow);

            _scanProgressBar = new ProgressBar
            {
                Minimum = 0, Maximum = 100, Height = 8, Foreground = _accent, Background = _bgSubtle,
                BorderThickness = new Thickness(0), Margin = new Thickness(0, 0, 0, 14)
            };
            stack.Children.Add(_scanProgressBar);

            // A fixed 420-pixel height with its own scroll bar keeps the log from growing the page
            // as lines are added; read-only and wrapping like the payload preview.
            _logTerminal = new TextBox
            {
                Background = new SolidColorBrush(Color.FromRgb(3, 7, 18)),
                Foreground = _textSecondary,
                BorderBrush = _borderLine,
                BorderThickness = new Thickness(1),
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                FontFamily = new FontFamily("Consolas, SF Mono, monospace"),
                FontSize = 10.5,
                Height = 420,
                Padding = new Thickness(6),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            stack.Children.Add(_logTerminal);

            _viewScanning.Children.Add(stack);
        }
    }
}
