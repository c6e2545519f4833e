/*
 * Drives a WiX managed bootstrapper through detect, plan and apply, and shows each stage in this
 * window. Detection callbacks fill the shared state: DetectRelatedBundle stores the related-bundle
 * operation in op, DetectPackageComplete sets isInstall from the AlfTrader package state, and
 * DetectComplete relabels the window for a downgrade or an update. Clicking the main button calls
 * Plan with Install or Uninstall, OnPlanComplete calls Apply, and the execute callbacks report
 * progress and the result. Engine callbacks reach the controls through Dispatcher.Invoke, and the
 * handlers that check isHidden skip UI work when it is set.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Navigation;
using static CustomUI.CustomBootstrapperApplication;

namespace CustomUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gets the BootstrapperApplication this window is using.
        /// </summary>
        public BootstrapperApplication Bootstrapper { get; private set; }

        /// <summary>
        /// True only after detection reports the AlfTrader package absent. It picks the planned
        /// action and the status texts, and while false a click plans Uninstall.
        /// </summary>
        private bool isInstall = false;
        public bool Cancel;
        /// <summary>
        /// Set only when the click plans an update, so OnExecuteComplete can pick the update
        /// success text over the install one.
        /// </summary>
        private bool isUpdate = false;
        /// <summary>
        /// Public flag; when true, the progress, execute and package-detection handlers return
        /// before touching any control.
        /// </summary>
        public bool isHidden = false;
        /// <summary>
        /// Holds the last operation reported by DetectRelatedBundle, so with several related
        /// bundles the last one wins; it keeps the enum's default until one is reported.
        /// </summary>
        private RelatedOperation op;

        public MainWindow(BootstrapperApplication bootstrapper)
        {
            this.InitializeComponent();

            this.Bootstrapper = bootstrapper;

            // Handlers must be attached before the engine runs Detect, or the detection state
            // fields keep their defaults.
            Bootstrapper.DetectPackageComplete += this.OnDetectPackageComplete;
            Bootstrapper.PlanComplete += this.OnPlanComplete;
            Bootstrapper.ExecuteProgress += this.OnExecuteProgress;
            Bootstrapper.ExecuteComplete += this.OnExecuteComplete;
            Bootstrapper.ExecuteBegin += this.OnExecuteBegin;
                  
            Bootstrapper.DetectRelatedBundle += this.Bootstrapper_DetectRelatedBundle;
            Bootstrapper.DetectRelatedMsiPackage += this.Bootstrapper_DetectRelatedMsiPackage;
            Bootstrapper.DetectUpdateComplete += this.Bootstrapper_DetectUpdateComplete;
            Bootstrapper.DetectUpdate += this.Bootstrapper_DetectUpdate;
            Bootstrapper.DetectBegin += this.Bootstrapper_DetectBegin;
            Bootstrapper.DetectComplete += this.Bootstrapper_DetectComplete;
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // DetectComplete follows the related-bundle callbacks, so op is final here. On a
            // downgrade the button becomes "Exit", which makes Install_Button_Click shut down
            // instead of planning.
            if(op == RelatedOperation.Downgrade)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    agreement.Visibility = Visibility.Hidden;
                    agreementLink.Visibility = Visibility.Hidden;
                    InstallButton.Content = "Exit";
                    Content.Text = "A new version of AlfTrader installed on your computer. Downgrade not supported.";
                }));
            }
            else if (op == RelatedOperation.MajorUpgrade || op == RelatedOperation.MinorUpdate)
            {
                // Update and major upgrade share one UI: the button text changes but the planned
                // action stays Install.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    agreement.Text = "By clicking Update button you agree to the ";
                    Content.Text = "The setup will update AlfTrader on your computer. Click update button to update software.";
                    InstallButton.Content = "Update";
                }));
            }
        }

        private void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
        }

        private void Bootstrapper_DetectUpdate(object sender, DetectUpdateEventArgs e)
        {
        }

        private void Bootstrapper_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
        }

        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Overwrites any earlier value rather than combining them.
            op = e.Operation;
        }

        private void Install_Button_Click(object sender, RoutedEventArgs e)
        {
            // The button label is the state here: "Exit" means shut down, so this test relies on
            // the exact text set in the other handlers.
            if((string)InstallButton.Content == "Exit")
            {
                BootstrapperDispatcher.InvokeShutdown();
                return;
            }
            Cancel = false;
            // Relabelled before planning, so a second click exits instead of starting another
            // plan.
            InstallButton.Content = "Exit";
            // Checked before isInstall, so an update plans Install even though the package may be
            // present; the engine's related-bundle handling then does the upgrade.
            if (op == RelatedOperation.MajorUpgrade || op == RelatedOperation.MinorUpdate)
            {
                isUpdate = true;
                process.Content = "Waiting to Update...";
                Bootstrapper.Engine.Plan(LaunchAction.Install);
            }
            else if (isInstall)
            {
                process.Content = "Waiting to Install...";
                Bootstrapper.Engine.Plan(LaunchAction.Install);
            }
            else
            {
                process.Content = "Waiting to Uninstall...";
                Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }
        }

        private void OnExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            if(isHidden)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                // Status is an HRESULT; a negative one means the install, update or uninstall failed.
                if (e.Status < 0)
                {
                    process.Content = "Setup failed";
                }
                else if(isInstall)
                {
                    if (isUpdate)
                        process.Content = "AlfTrader updated successfully";
                    else
                        process.Content = "AlfTrader installed successfully";
                }
                else
                {
                    process.Content = "AlfTrader uninstalled successfully";
                }

            }));
        }

        private void OnExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            if(isHidden)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                if (isInstall)
                {
                    // Uses op, not isUpdate, to choose "Updating" over "Installing".
                    if (op == RelatedOperation.MajorUpgrade || op == RelatedOperation.MinorUpdate)
                        process.Content = "Updating AlfTrader...";
                    else
                        process.Content = "Installing AlfTrader...";
                }
                else
                {
                    process.Content = "Uninstalling AlfTrader...";
                }

            }));
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if(isHidden)
            {
                return;
            }
            
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                // Only the package with this exact id affects the UI; other packages are ignored,
                // and states other than Absent and Present leave the button as it was.
                if (e.PackageId == "AlfTrader")
                {
                    // Absent means a fresh install, so isInstall becomes true and the agreement
                    // stays visible.
                    if (e.State == PackageState.Absent)
                    {
                        InstallButton.Content = "Install";
                        isInstall = true;
                    }
                    else if (e.State == PackageState.Present)
                    {
                        // Present means uninstall; the agreement is hidden because accepting terms
                        // is not needed to remove software.
                        InstallButton.Content = "Uninstall";
                        isInstall = false;
                        agreement.Visibility = Visibility.Hidden;
                        agreementLink.Visibility = Visibility.Hidden;
                        Content.Text = "The uninstaller will delete AlfTrader from your computer. Click uninstall button to delete software.";
                    }
                }
            }));    
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Status is an HRESULT, so Apply runs only when planning did not fail; on failure
            // nothing is applied and the status text stays at "Waiting to ...".
            if (e.Status >= 0)
            {
                // IntPtr.Zero passes no parent window handle to the engine.
                Bootstrapper.Engine.Apply(System.IntPtr.Zero);
            }
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            if(isHidden)
            {
                return;
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {           
                // The percentage goes straight into Value, which fits the ProgressBar's default
                // range of 0 to 100.
                this.ProgressBar.Value = e.ProgressPercentage;
            }));
        }

        private void Close_MouseEnter(object sender, MouseEventArgs e)
        {

            path.Fill = new SolidColorBrush(Colors.White);
        }

        private void Close_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the dark fill of the close glyph when the pointer leaves; entering,
            // pressing and releasing all set it white.
            path.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF262626"));
        }

        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            path.Fill = new SolidColorBrush(Colors.White);
        }

        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            path.Fill = new SolidColorBrush(Colors.White);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Shutting down the bootstrapper dispatcher ends its message loop, which closes the
            // setup UI.
            BootstrapperDispatcher.InvokeShutdown();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down and throws otherwise, so other
            // buttons are filtered out.
            if(e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the link with the default handler for its
            // scheme; Handled stops further navigation processing.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
