/*
 * Runs a service that takes each payload from an incoming queue endpoint, decodes it as UTF-8 text
 * and transforms it between formats using map files named in Settings. The UTF-8 result is then
 * written to an outgoing endpoint. Initialize builds both endpoints and one shared transformation
 * engine, then registers the per-payload handler. Stop disposes both endpoints.
 */
using System;
using System.IO;
using Tc.Pub.Transformation;
using Foundry.IntegrationGateway.Common.ClientApi;

namespace Foundry.IntegrationGateway.Components.ZalreMex
{
    public class Program : Starter
    {
        private MqReader _fromMq;
        private MqWriter _toMq;
        private TransformationEngine _transform;

        public static void Main(string[] args) => Start<Program>(args);

        public Program()
        {
            LifeSpan = App<Settings>.Instance.LifeSpan;
        }

        protected override void Initialize(string[] args = null)
        {
            _fromMq = App<MqSettings>.Instance.CreateFromEndPoint();
            _toMq = App<MqSettings>.Instance.CreateToEndPoint();
            // Both map files are read only once, here, so changes to them are not picked up while
            // the service runs.
            _transform = new TransformationEngine()
            {
                SourceMap = File.ReadAllText(App<Settings>.Instance.TransformationMapIn),
                DestMap = File.ReadAllText(App<Settings>.Instance.TransformationMapOut),
                SourceFormat = App<Settings>.Instance.SourceFormat,
                DestFormat = App<Settings>.Instance.DestinationFormat,
            };

            _fromMq.ReadFrom((payload) =>
            {
                try
                {
                    // The same engine instance serves every payload: SourceData is overwritten and
                    // DestData read back, so concurrent handler calls would share this state.
                    _transform.SourceData = System.Text.Encoding.UTF8.GetString(payload);
                    _transform.Transform();
                    var result = System.Text.Encoding.UTF8.GetBytes(_transform.DestData);
                    _toMq.WriteTo(result);
                    Starter.ReportConsole($"{payload.Length} bytes read from [{_fromMq.ReadFromQueueName}] - Transformed - {result.Length} bytes written to [{_toMq.WriteToExchangeName}]");
                }
                catch (Exception ex)
                {
                    // Failures in decoding, transforming or writing are reported here and not
                    // rethrown, so nothing is written for that payload.
                    Starter.ReportErrorConsole(ex);
                }
            });
        }

        protected override void Stop()
        {
            _fromMq.Dispose();
            _toMq.Dispose();
        }
    }
}
