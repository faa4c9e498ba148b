/*
 * Holds the values Program reads: the paths of the two map files, the source and destination
 * format names given to the engine, and LifeSpan.
 */
using Foundry.IntegrationGateway.Common.ClientApi;
using System;

namespace Foundry.IntegrationGateway.Components.ZalreMex
{
    public class Settings : AppSettings
    {
        public string TransformationMapIn { get; set; }
        public string TransformationMapOut { get; set; }
        public string DestinationFormat { get; set; }
        public string SourceFormat { get; set; }
        public TimeSpan LifeSpan { get; set; }
    }
}
