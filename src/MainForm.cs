using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CleanupToolbox.Cleanup;
using CleanupToolbox.Controls;
using CleanupToolbox.Pages;

namespace CleanupToolbox
{
    /// <summary>
    /// Main window: a sidebar that switches between the tool pages, and a status line. Pages see it
    /// only as IShell.
    /// </summary>
    internal sealed class MainForm : Form, IShell
    {
        private readonly Panel _sidebar;
        private readonly Panel _content;
        private readonly Label _statusLabel;
        private readonly List<ModernButton> _navButtons = new List<ModernButton>();
        private readonly List<Control> _pages = new List<Control>();

        public MainForm()
        {
            Text = AppInfo.DisplayName;
            Font = Theme.UiFont(9F);
            BackColor = Theme.Background;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1400, 800);
            MinimumSize = new Size(1000, 680);

            _content = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Background };

            _sidebar = new Panel { Dock = DockStyle.Left, Width = 200, BackColor = Theme.Card };
            Label brand = Ui.TextFixed(AppInfo.BrandLine, 11F, Theme.Text, ContentAlignment.MiddleLeft, FontStyle.Bold);
            brand.SetBounds(18, 16, 176, 52);
            _sidebar.Controls.Add(brand);
            // A 1px divider sits on the sidebar's last column (x 199 of width 200). The 4000px
            // height covers any window height without resize handling.
            _sidebar.Controls.Add(new Panel { BackColor = Theme.Border, Bounds = new Rectangle(199, 0, 1, 4000) });

            Panel statusBar = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Theme.Card };
            _statusLabel = Ui.TextFixed("就绪", 8.6F, Theme.TextSecondary, ContentAlignment.MiddleLeft);
            _statusLabel.Name = "status";
            _statusLabel.Dock = DockStyle.Fill;
            _statusLabel.Padding = new Padding(14, 0, 0, 0);
            statusBar.Controls.Add(_statusLabel);

            // Both cleaning pages share CleanerPage. The catalogue and the privacy flag decide
            // what each one lists.
            AddPage("垃圾清理", new CleanerPage(this, CleanCatalog.Junk(), "垃圾清理",
                "扫描临时文件、系统缓存、浏览器缓存与回收站，释放磁盘空间", "一键清理", privacy: false));
            AddPage("隐私痕迹清理", new CleanerPage(this, CleanCatalog.Privacy(), "隐私痕迹清理",
                "清除最近使用记录、运行与搜索历史、剪贴板等使用痕迹", "清除痕迹", privacy: true));
            AddPage("启动项管理", new StartupPage(this));
            AddPage("系统优化", new TweakPage(this));
            AddPage("系统信息", new SystemPage(this));

            ModernButton about = Ui.Button("关于", ButtonKind.Secondary, 164, 34, 9F);
            about.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            // The bottom anchor keeps the button's distance to the sidebar's lower edge as the
            // window changes height.
            about.Location = new Point(18, _sidebar.Height - 52);
            about.Click += (_, __) => MessageBox.Show(this, AppInfo.DisplayName + Environment.NewLine + AppInfo.CopyrightLine,
                "关于", MessageBoxButtons.OK, MessageBoxIcon.Information);
            _sidebar.Controls.Add(about);

            // Docking runs in reverse add order: the status bar takes the bottom, the sidebar the
            // left, and the content fills the rest.
            Controls.Add(_content);
            Controls.Add(_sidebar);
            Controls.Add(statusBar);

            // The first page is shown on Load, once the window exists, so its OnActivated runs
            // against a live form.
            Load += (_, __) => ShowPage(0);
        }

        private void AddPage(string title, Control page)
        {
            // The page's index is captured now, so each nav button's click opens its own page, not
            // whichever page was added last.
            int index = _pages.Count;
            ModernButton button = Ui.Button(title, ButtonKind.Secondary, 164, 40, 9.6F);
            // Buttons stack 48px apart starting at y 84, so the third page's button sits at y 180.
            button.Location = new Point(18, 84 + index * 48);
            button.Click += (_, __) => ShowPage(index);
            _navButtons.Add(button);
            _sidebar.Controls.Add(button);

            // Pages start hidden, and ShowPage makes exactly one visible.
            page.Visible = false;
            _pages.Add(page);
            _content.Controls.Add(page);
        }

        private void ShowPage(int index)
        {
            // This assumes nav buttons and pages pair up by index. AddPage always adds one of
            // each.
            for (int i = 0; i < _pages.Count; i++)
            {
                _navButtons[i].Kind = i == index ? ButtonKind.Primary : ButtonKind.Secondary;
                _pages[i].Visible = i == index;
            }
            ((IToolPage)_pages[index]).OnActivated();
        }

        public void SetStatus(string text)
        {
            // Pages report from await continuations, which may run after the window has closed.
            if (IsDisposed) return;
            _statusLabel.Text = text;
        }
    }
}
