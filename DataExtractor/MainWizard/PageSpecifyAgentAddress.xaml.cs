using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using JetBrains.Annotations;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenbevel.Exceptions;
using Zenbevel.Exceptions.Agent;
using Zenbevel.Exceptions.Console;
using Zenbevel.Sharepoint.Client;
using DataExtractor.Models;
using Zenbevel.Wcf;
using SvcConnectionPointManagement;
using System.ServiceModel.Security;
using System.ServiceModel;

namespace DataExtractor.MainWizard
{
  /// <summary>
  /// Элемент управления выбора адреса машины, на котором расположен агент SharePoint
  /// </summary>
  public partial class PageSpecifyAgentAddress : MainWizardPage
  {
    #region Constants
    /// <summary>
    /// Default TCP/IP port for the agent
    /// </summary>
    public const int DefaultPort = 9879;
    #endregion Constants

    #region Private fields

    /// <summary>
    /// Starts true so the address box and Next stay disabled until TryToFindAgent finishes or finds
    /// the search disabled.
    /// </summary>
    [NotNull]
    private bool IsAgentSearchInProgress = true;
    [NotNull]
    private bool IsAgentSearchCanceled;
    /// <summary>
    /// Written by the search worker and read in the dispatcher callback that the worker posts
    /// afterwards.
    /// </summary>
    private string AgentSearchResult;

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
    #endregion Private fields

    #region Embedding
    /// <summary>
    /// Конструктор
    /// </summary>
    public PageSpecifyAgentAddress()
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

      // The directory search starts as soon as the model is set, before the page is first
      // activated.
      TryToFindAgent();
    }

    /// <summary>
    /// Получение имени соответствующего элемента в левом меню
    /// </summary>
    /// <returns>Имя элемента левого меню, его нужно выделить при активации страницы</returns>
    public string NavItemName()
    {
      return "NavAgentAddress";
    }

    public string HelpTopicName()
    {
      return "24528";
    }

    /// <summary>
    /// Действия при активации страницы
    /// </summary>
    public void PageActivated(bool goForward)
    {
      TheAgentAddressTextBox.Focus();
      TheLoadingIndicator.Visibility = Visibility.Hidden;

      // Скрываем сообщения об ошибках
      CollapseAllErrorPanels();
      Update();
    }

    /// <summary>
    /// Действия при деактивации страницы
    /// </summary>
    public void PageDeactivated()
    {
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Не следует передавать литералы в качестве параметров при вызове методов для локализованных параметров", Justification = "Мы уже проверяем во время выполнения, что сообщение задано.")]
    public bool PageCanBeDeactivated()
    {
      // Фоновые потоки будут обращаться к этому.
      var dispatcher = Dispatcher.CurrentDispatcher;

      // Запоминаем выбранные адрес агента и логин-пароль
      System.Net.NetworkCredential agentCredentials = Tools.MakeNetworkCredentials(
        TheAgentUserNameTextBox.Text,
        TheAgentPasswordBox.Password);

      // Проверяет корректность URI
      Uri agentUri = MakeAgentUri();
      // A malformed address is reported at once, and no worker is queued.
      if (agentUri == null)
      {
        TheIncorrectAddressErrorPanel.Visibility = Visibility.Visible;
        return false;
      }

      // Выполняем основную часть работу в рабочем потоке
      ThreadPool.QueueUserWorkItem(delegate
      {
        // Every post from this worker uses Background priority, so the posts run in order. The
        // panels are collapsed before any error panel is shown, and the UI is enabled again last.
        dispatcher.BeginInvoke(DispatcherPriority.Background, ((ThreadStart)delegate
        {
          // Запрещаем пользователю снова жать на кнопку
          IsEnabled = false;
          TheController.CanGoNext = false;
          TheLoadingIndicator.Visibility = Visibility.Visible;

          CollapseAllErrorPanels();
        }));

        AgentLogon agentLogon = null;
        Farm farm = null;
        FarmVersion agentVersion = null;
        try
        {
          // Проверяем, можем ли мы присоединяться к агенту.
          // Хостом агента является ShP-сервер.
          WcfEndpoint agentService = new WcfEndpoint(agentUri, agentCredentials);
          // The logon result is needed to get the farm, and the farm is needed to open the
          // browser.
          agentLogon = AgentLogonProvider.Logon(agentService);

          farm = AgentServicesProvider.GetFarm(agentLogon);
          // Проверяем, можем ли мы можем работать с драйвером для агента
          using (FarmBrowser browser = farm.GetBrowser())
            agentVersion = browser.GetVersion();
        }
        catch (SecurityNegotiationException)
        {
          // Не удалось войти в систему под заданными учётными данными
          dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            (ThreadStart)delegate
            {
              TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Visible;
            });
        }
        catch (EndpointNotFoundException)
        {
          // Сервера по этому адресу нет
          dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            (ThreadStart)delegate
            {
              TheEndpointNotFoundErrorPanel.Visibility = Visibility.Visible;
            });
        }
        catch (FailedToInitializeLocalFarm e)
        {
          // The farm failure is wrapped in FailedToInitializeLocalFarmOnAgent before it is shown.
          dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            (ThreadStart)delegate
            {
              TheFailedToConnectErrorPanel.Error = new FailedToInitializeLocalFarmOnAgent(e);
              TheFailedToConnectErrorPanel.Visibility = Visibility.Visible;
            });
        }
        catch (Exception e)
        {
          // Every exception is caught, so the closing post below always runs.
          dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            (ThreadStart)delegate
            {
              TheFailedToConnectErrorPanel.Error = e;
              TheFailedToConnectErrorPanel.Visibility = Visibility.Visible;
            });
        }

        dispatcher.BeginInvoke(DispatcherPriority.Background, ((ThreadStart)delegate
        {
          // Разрешаем пользователю снова жать на кнопку
          IsEnabled = true;
          TheController.CanGoNext = true;
          TheLoadingIndicator.Visibility = Visibility.Hidden;

          // Navigation depends on the version, which is assigned only once logon, GetFarm and
          // GetVersion have all returned.
          if (agentVersion != null)
          {
            // Запоминаем выбранный адрес агента и логин-пароль
            TheModel.SetPageSpecifyAgentAddressData(
              agentLogon,
              farm,
              agentVersion,
              agentCredentials,
              agentUri);

            // Переходим на следующую страницу
            TheController.GoNextForce();
          }
        }));
      });

      // Always refuses the synchronous request. The worker navigates with GoNextForce on success.
      return false;
    }
    #endregion Реализация методов MainWizardPage

    #region Implementation
    /// <summary>
    /// Fills in the address from the directory when search is enabled. Otherwise it marks the
    /// search as finished so the address can be typed.
    /// </summary>
    private void TryToFindAgent()
    {
      if (TheModel.IsSearchInADEnabled)
      {
        TheAgentSearchIndicator.Visibility = Visibility.Visible;

        // Фоновые потоки будут обращаться к этому.
        var dispatcher = Dispatcher.CurrentDispatcher;

        // Добавляем запись о фоновом потоке
        ThreadPool.QueueUserWorkItem(delegate
                                       {
                                         var cp = new SvcConnectionPointMgr();
                                         var foundConnectionPoints = cp.FindConnectionPoints(SvcConnectionPointMgr.SharePointAgentSCPIdentifier);
                                         if (foundConnectionPoints != null && foundConnectionPoints.Count > 0)
                                         {
                                           // Keeps the point with the highest usnChanged, and on a
                                           // tie the earlier one stays. For values 100, 250 and
                                           // 180 the second point is chosen.
                                           SvcConnectionPoint chosenCP = foundConnectionPoints[0];
                                           foreach (var connectionPoint in foundConnectionPoints)
                                             if (chosenCP.usnChanged < connectionPoint.usnChanged)
                                               chosenCP = connectionPoint;
                                           AgentSearchResult = chosenCP.dnsName;
                                           // The port is appended only when it differs from
                                           // DefaultPort, compared as text. Binding "9879" gives
                                           // "host", and binding "8080" gives "host:8080".
                                           if(chosenCP.svcBinding != DefaultPort.ToString())
                                             AgentSearchResult += ":" + chosenCP.svcBinding;
                                         }

                                         // Определяем действие, выполняющееся в главном потоке
                                         dispatcher.BeginInvoke(
                                           DispatcherPriority.Background,
                                           (ThreadStart)delegate
                                                          {
                                                            // Cancelling does not stop this worker. After a
                                                            // cancel its result is discarded, so text the user
                                                            // typed is kept.
                                                            IsAgentSearchInProgress = false;
                                                            TheAgentSearchIndicator.Visibility = Visibility.Collapsed;
                                                            if (!IsAgentSearchCanceled)
                                                            {
                                                              if (!string.IsNullOrEmpty(AgentSearchResult)) TheAgentAddressTextBox.Text = AgentSearchResult;
                                                            }
                                                            Update();
                                                          });
                                       });
      }
      else
      {
        TheAgentSearchIndicator.Visibility = Visibility.Collapsed;
        IsAgentSearchInProgress = false;
      }
    }

    #region Privates
    /// <summary>
    /// Скрывает все панели ошибок
    /// </summary>
    [ContractVerification(false)]
    private void CollapseAllErrorPanels()
    {
      // Скрываем сообщения об ошибках
      TheIncorrectCredentialsErrorPanel.Visibility = Visibility.Collapsed;
      TheIncorrectAddressErrorPanel.Visibility = Visibility.Collapsed;
      TheFailedToConnectErrorPanel.Visibility = Visibility.Collapsed;
      TheEndpointNotFoundErrorPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Обновить состояние
    /// </summary>
    private void Update()
    {
      // The address box is editable only after the search has ended or been cancelled. Next also
      // needs an address, a user name and a password that are all non-empty.
      TheAgentAddressTextBox.IsEnabled = !IsAgentSearchInProgress || IsAgentSearchCanceled;

      // Там должен быть разумный адрес
      TheController.CanGoNext =
        (!IsAgentSearchInProgress || IsAgentSearchCanceled) &&
        !string.IsNullOrEmpty(TheAgentAddressTextBox.Text) &&
        !string.IsNullOrEmpty(TheAgentUserNameTextBox.Text) &&
        !string.IsNullOrEmpty(TheAgentPasswordBox.Password);
    }

    /// <summary>
    /// Превращает строку в адрес
    /// </summary>
    /// <returns>Адрес, построенный по строке со страницы. Если нельзя, то null</returns>
    private Uri MakeAgentUri()
    {
      // Берём адрес из поля воода
      var address = TheAgentAddressTextBox.Text;

      // Проверяем вводит ли пользователь порт вручную
      string[] separateByPort = address.Split(':');
      // Splitting on ':' turns "agent01:8080" into port 8080 and "agent01" into DefaultPort. More
      // than one colon, as in an IPv6 literal, returns null.
      int port = DefaultPort;
      if (separateByPort.Length < 1 || separateByPort.Length > 2)
        return null;

      // Берём введённый вручную порт
      if (separateByPort.Length == 2 && !int.TryParse(separateByPort[1], out port))
        return null;

      string agentAddressWithoutPort = (separateByPort[0]);

      // Проверяем правильность хоста
      Uri.CheckHostName(agentAddressWithoutPort);
      // An empty or malformed host name gives Unknown and is rejected.
      if (Uri.CheckHostName(agentAddressWithoutPort) == UriHostNameType.Unknown)
        return null;

      // A parsed port below -1 or above 65535 makes UriBuilder throw, and the catch turns that
      // into null.
      try
      {
        // Собираем UriString
        UriBuilder uriBuilder = new UriBuilder(Uri.UriSchemeHttp, agentAddressWithoutPort, port);
        Uri uri = uriBuilder.Uri;
        return uri;
      }
      catch (Exception)
      {
        return null;
      }
    }
    #endregion Privates

    #endregion
    #endregion Embedding

    private void CancelSearch_Click(object sender, RoutedEventArgs e)
    {
      // Only sets the flag. The background search keeps running, and its late result is ignored.
      IsAgentSearchCanceled = true;
      TheAgentSearchIndicator.Visibility = Visibility.Collapsed;
      Update();
    }
    
    private void TheAgentAddressTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      Update();
    }

    private void TheAgentUserNameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      Update();
    }

    private void TheAgentPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      Update();
    }
  }
}
