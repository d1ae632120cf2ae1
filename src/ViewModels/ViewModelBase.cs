/*
 * Common base deriving ObservableObject so that derived view models get property change
 * notification; its constructor does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DnsClient;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Sockets;
using System.Text.Json;

namespace EvroFen.ViewModels
{
    public class ViewModelBase : ObservableObject
    {

        public ViewModelBase()
        {

        }
    }
}
