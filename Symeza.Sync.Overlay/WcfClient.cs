/*
 * Keeps one shared WCF query-service client in static state for the overlay classes.
 * GetServiceClientQuery builds it lazily, passing the database folder to the service first, and
 * returns null instead of throwing when that fails. ResetChannel aborts and drops the client so
 * the next call reconnects.
 */
using System;
using System.ServiceModel;
using System.Reflection;

using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Interfaces;

using Symeza.ProSystem.Trace;


namespace Symeza.Sync
{
  public class WcfClient
  {
    static readonly PTracer log = PTrace.getTracer("Symeza.Sync.IO.OverlayIcon", MethodBase.GetCurrentMethod().DeclaringType);

    static IQueryService _ServiceClientQuery = null;

    public static IQueryService GetServiceClientQuery()
    {
      if (_ServiceClientQuery == null)
      {
        try
        {
          NewWcfClient();
        }
        catch (Exception ex)
        {
          log.Warn(ex.ToString());
        }
      }

      return _ServiceClientQuery;
    }

    private static void NewWcfClient()
    {
      IQueryService serviceClient = ConnectToQueryHost();
      if(serviceClient != null)
      {
        // Every new connection first passes the database folder to the service before any query;
        // only then is it shared.
        serviceClient.SetDataDirectory(new DataAccessFactory().GetProomSyncDataService().DataBaseFullFolder);
      }
      // Reached only when SetDataDirectory succeeds, so a failure leaves the field null and the
      // next call tries again.
      _ServiceClientQuery = serviceClient;
    }

    /// <summary>
    /// Returns the current client without connecting; it may be null.
    /// </summary>
    public static IQueryService QueryService
    {
      get
      {
        return _ServiceClientQuery;
      }
    }

    public static void ResetChannel()
    {
      (_ServiceClientQuery as IClientChannel)?.Abort();
      _ServiceClientQuery = null;
    }

    // The factory of the last channel made; the next connection closes it with its channels.
    static ChannelFactory<IQueryService> _Factory = null;

    public static IQueryService ConnectToQueryHost()
    {
      // Aborting the previous factory also tears down any channel it made, before a new one is
      // built.
      _Factory?.Abort();
      ChannelFactory<IQueryService> factory = _Factory = new ChannelFactory<IQueryService>(
          ServiceEndpoints.CreateBinding(false), new EndpointAddress(ServiceEndpoints.GetAddress(ServiceEndpoints.QueryName)));
      IQueryService serviceClient = factory.CreateChannel();
      (serviceClient as IClientChannel).Open();
      return serviceClient;
    }

  }
}
