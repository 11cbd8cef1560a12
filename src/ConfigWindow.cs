/*
 * Builds the settings dialog in code and writes the user's choices back on OK. The animation list
 * is bound to catalog descriptors by key, and the idle launcher checkbox and minutes box start
 * from the current scheduled task state and stored settings. On OK the minutes are validated, the
 * animation and minutes are saved, and the scheduled task is installed or removed to match the
 * checkbox. The window stays open on invalid input or a task failure, so the user can correct it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MystifyScreensaver
{
    internal sealed class ConfigWindow : Window
    {
        private readonly SettingsStore settingsStore;
        private readonly ComboBox animationComboBox;
        private readonly CheckBox idleLauncherCheckBox;
        private readonly TextBox idleMinutesTextBox;

        public ConfigWindow(AnimationCatalog catalog, SettingsStore settingsStore)
        {
            this.settingsStore = settingsStore;

            Title = "MystifyUpgraded Settings";
            Width = 460;
            Height = 300;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;

            StackPanel root = new StackPanel { Margin = new Thickness(16) };

            root.Children.Add(new TextBlock { Text = "Animation:", Margin = new Thickness(0, 0, 0, 6) });

            // SelectedValuePath makes SelectedValue the descriptor Key, which is what the settings
            // store saves.
            animationComboBox = new ComboBox
            {
                DisplayMemberPath = "DisplayName",
                SelectedValuePath = "Key",
                ItemsSource = catalog.Descriptors
            };
            // Resolving through FindByKeyOrDefault means a missing or unknown stored key selects
            // the default animation instead of leaving the list empty.
            animationComboBox.SelectedValue = catalog.FindByKeyOrDefault(settingsStore.LoadSelectedAnimationKey()).Key;
            root.Children.Add(animationComboBox);

            idleLauncherCheckBox = new CheckBox
            {
                Content = "Launch on idle via Task Scheduler",
                Margin = new Thickness(0, 18, 0, 0),
                IsChecked = IdleLauncherTask.Exists()
            };
            root.Children.Add(idleLauncherCheckBox);

            StackPanel idleMinutesRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0)
            };

            idleMinutesRow.Children.Add(new TextBlock
            {
                Text = "Idle minutes:",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            });

            idleMinutesTextBox = new TextBox
            {
                Width = 60,
                Text = settingsStore.LoadIdleLauncherMinutes().ToString()
            };
            idleMinutesRow.Children.Add(idleMinutesTextBox);

            root.Children.Add(idleMinutesRow);

            root.Children.Add(new TextBlock
            {
                Text = "Bypasses Windows screensaver idle. If the .scr is deleted, the task removes itself.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0),
                Opacity = 0.75
            });

            StackPanel buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 24, 0, 0)
            };

            Button okButton = new Button
            {
                Content = "OK",
                Width = 80,
                Margin = new Thickness(0, 0, 8, 0),
                IsDefault = true
            };
            okButton.Click += OnOkClicked;

            Button cancelButton = new Button
            {
                Content = "Cancel",
                Width = 80,
                IsCancel = true
            };
            cancelButton.Click += OnCancelClicked;

            buttonRow.Children.Add(okButton);
            buttonRow.Children.Add(cancelButton);

            root.Children.Add(buttonRow);

            Content = root;
        }

        private void OnCancelClicked(object sender, RoutedEventArgs eventArguments)
        {
            Close();
        }

        private void OnOkClicked(object sender, RoutedEventArgs eventArguments)
        {
            // Any text that int.TryParse rejects stops here before anything is saved or the task
            // is touched.
            if (!int.TryParse(idleMinutesTextBox.Text.Trim(), out int idleMinutes))
            {
                MessageBox.Show(this, "Idle minutes must be a whole number.", "Idle Launcher", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Settings are saved before the task call, so a failing task install or removal still
            // leaves the new animation and minutes stored.
            settingsStore.Save((string)animationComboBox.SelectedValue, idleMinutes);

            try
            {
                // IsChecked is a nullable bool; comparing with true treats an indeterminate state
                // as unchecked, which removes the task.
                if (idleLauncherCheckBox.IsChecked == true)
                {
                    IdleLauncherTask.Install(idleMinutes);
                }
                else
                {
                    IdleLauncherTask.Remove();
                }
            }
            catch (Exception exception)
            {
                // Returns without closing so the user sees the error and can retry or cancel.
                MessageBox.Show(this, exception.Message, "Idle Launcher", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Close();
        }
    }
}
