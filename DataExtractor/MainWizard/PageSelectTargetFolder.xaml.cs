using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using JetBrains.Annotations;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DataExtractor.Dialogs;
using DataExtractor.Models;

namespace DataExtractor.MainWizard
{
  /// <summary>
  /// Элемент управления выбора целевой папки
  /// </summary>
  public partial class PageSelectTargetFolder : MainWizardPage
  {
    /// <summary>
    /// Объект, управляющий Wizard
    /// </summary>
    [NotNull]
    private MainWizardController TheController;

    /// <summary>
    /// Данные, расположенные в Wizard
    /// </summary>
    [NotNull]
    private MainWizardModel TheModel;

    /// <summary>
    /// Конструктор
    /// </summary>
    public PageSelectTargetFolder()
    {
      InitializeComponent();
    }

    #region Реализация методов MainWizardPage

    /// <summary>
    /// Запоминание объектов, управляющих мастером
    /// </summary>
    /// <param name="controller">Объект, управдяющий Wizard</param>
    /// <param name="model">Данные, расположенные в Wizard</param>
    public void SetController(MainWizardController controller, MainWizardModel model)
    {
      TheController = controller;
      TheModel = model;
    }

    /// <summary>
    /// Получение имени соответствующего элемента в левом меню
    /// </summary>
    /// <returns>Имя элемента левого меню, его нужно выделить при активации страницы</returns>
    public string NavItemName()
    {
      return "NavTargetFolder";
    }

    public string HelpTopicName()
    {
      return "24536";
    }

    /// <summary>
    /// Действия при активации страницы
    /// </summary>
    public void PageActivated(bool goForward)
    {
      // Clears errors and the loading indicator left over from an earlier check, because the page
      // can be entered again after leaving it.
      CollapseAllErrorPanels();
      TheLoadingIndicator.Visibility = Visibility.Hidden;
      // Stores the current text in the model and enables Next only when the text is not empty.
      Update();
    }

    /// <summary>
    /// Действия при активации страницы
    /// </summary>
    public void PageDeactivated()
    {
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Не следует передавать литералы в качестве параметров при вызове методов для локализованных параметров", Justification = "Мы уже проверяем во время выполнения, что сообщение задано.")]
    public bool PageCanBeDeactivated()
    {
      // Captured on the UI thread. Dispatcher.CurrentDispatcher on a pool thread would create a
      // new dispatcher instead of returning this one.
      Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

      CollapseAllErrorPanels();

      TheLoadingIndicator.Visibility = Visibility.Visible;
      // Next and the content stay disabled until the finally block enables them again.
      TheController.CanGoNext = false;
      TheContent.IsEnabled = false;

      ThreadPool.QueueUserWorkItem(delegate
      {
        bool pageCanBeDeactivated = false;
        try
        {
          // Запрашиваем учётные данные.
          // Ставим в цикл, чтобы после неуспешного выполнения ставить пользователю предидущие.
          NetworkCredential credentials = this.TheModel.CredentialStorage.GetNetworkCredentials(TheModel.TargetFolder);
          // Pass 0 tries the stored credentials without asking. Pass 1 asks the user and retries
          // once. Errors for denied write access or wrong credentials are shown only on pass 1.
          for (int i = 0; i < 2; i++)
          {
            if (i > 0)
            {
              bool? result = false;
              dispatcher.Invoke(DispatcherPriority.Background, (ThreadStart) delegate
              {
                // Запросить учётные данные у пользователя
                NetworkCredentialWindow credentialsWindow = new NetworkCredentialWindow(credentials, TheModel.TargetFolder);
                result = credentialsWindow.ShowDialog();
                credentials = credentialsWindow.GetCredential();
              });
              // A cancelled dialog ends the check. The finally block still restores the UI,
              // without navigating.
              if (result == false)
                // Пользователь отказался вводить учётные данные.
                return;
            }

            try
            {
              if (IsFolderWriteAccessible(TheModel.TargetFolder, credentials, TheModel.ExtractionWay))
              {
                // Credentials are stored only after the folder has proved writable.
                this.TheModel.CredentialStorage.SetNetworkCredential(TheModel.TargetFolder, credentials);
                pageCanBeDeactivated = true;
                return;
              }
              if (i > 0)
              {
                dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { TheNoWritePermissionErrorPanel.Visibility = Visibility.Visible; });
              }
            }
            catch (Zenbevel.Exceptions.Security.IncorrectCredentialsCheckingWriteAccessibilityException)
            {
              if (i > 0)
              {
                dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate { TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Visible; });
              }
            }
            catch (Exception e)
            {
              // Any other failure is shown as a path error on either pass and ends the loop
              // without asking for credentials.
              dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate
              {
                TheIncorrectPathErrorPanel.Visibility = Visibility.Visible;
                TheIncorrectPathErrorPanel.Error = e;
              });
              break;
            }
          }
        }
        finally
        {
          // Runs on every exit path, including the early returns, so the page is never left
          // disabled.
          dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate
          {
            TheLoadingIndicator.Visibility = Visibility.Hidden;
            TheController.CanGoNext = true;
            TheContent.IsEnabled = true;

            // Navigation happens here, after the asynchronous check has finished.
            if (pageCanBeDeactivated)
              TheController.GoNextForce();
          });
        }
      });

      // Always refuses the synchronous request. The worker calls GoNextForce when the check
      // succeeds.
      return false;
    }

    #region Implementation
    /// <summary>
    /// Проверка доступности папки для записи
    /// </summary>
    /// <param name="folder">Путь к папке </param>
    /// <param name="credentials">Учётные данные для доступа к папке(могут быть пустыми, тогда берутся текущие учётыне данные приложения) </param>
    /// <param name="way">Способ извлечения данных </param>
    /// <returns>true, если папка доступна для записи, иначе false</returns>
    [ContractVerification(false)]
    private bool IsFolderWriteAccessible(
      string folder,
      Models.NetworkCredential credentials,
      MainWizardModel.DataExtractionWay way)
    {
      // The check depends on the extraction way. AsIs writes from this process and uses
      // PermissionChecker, and any other way goes through the model.
      if (way == MainWizardModel.DataExtractionWay.AsIs)
        return PermissionChecker.IsFolderWriteAccessible(TheModel.TargetFolder, credentials);
      return TheModel.CheckAgentFolderCredentials(TheModel.TargetFolder, credentials);
    }

    /// <summary>
    /// Обновить состояние
    /// </summary>
    private void Update()
    {
      // Запоминаем выбранное
      TheModel.SetPageSelectTargetFolder(TheTargetFolderTextBox.Text);

      // Проверяем состояние
      TheController.CanGoNext = !string.IsNullOrEmpty(TheTargetFolderTextBox.Text);
    }

    /// <summary>
    /// Скрывает все панели ошибок
    /// </summary>
    private void CollapseAllErrorPanels()
    {
      TheIncorrectPathErrorPanel.Visibility = Visibility.Collapsed;
      TheNoWritePermissionErrorPanel.Visibility = Visibility.Collapsed;
      TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Collapsed;
    }
    #endregion
    #endregion

    private void TheBrowseButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

      // Select a folder and return a value indicating whether the 
      // user selected a folder (DialogResult.OK) or canceled the 
      // dialog box (DialogResult.Cancel).
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        TheTargetFolderTextBox.Text = dialog.SelectedPath;
      }

      // Also runs when the dialog is cancelled. A picked path changes the text, which runs Update
      // through TextChanged as well.
      Update();
    }

    private void TheTargetFolderTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      Update();
    }
  }
}
