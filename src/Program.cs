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
            // Read in the constructor, before Initialize runs, so the lifetime is set even if
            // setup fails.
            LifeSpan = App<Settings>.Instance.LifeSpan;
        }

        protected override void Initialize(string[] args = null)
        {
            _fromMq = App<MqSettings>.Instance.CreateFromEndPoint();
            _toMq = App<MqSettings>.Instance.CreateToEndPoint();
            // Both map files are read once here, so edits to them take effect only after a
            // restart.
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
                    // ASCII decoding turns every byte above 127 into '?', so the mapping only ever
                    // sees 7-bit text.
                    _transform.SourceData = System.Text.Encoding.ASCII.GetString(payload);
                    _transform.Transform();
                    // This line is logged before the write, so it still appears when WriteTo then
                    // throws.
                    Starter.ReportConsole($"{payload.Length} bytes read from [{_fromMq.ReadFromQueueName}] - Transformed - {_transform.DestData.Length} bytes written to [{_toMq.WriteToExchangeName}]");
                    _toMq.WriteTo(System.Text.Encoding.ASCII.GetBytes(_transform.DestData));
                }
                catch (Exception ex)
                {
                    // A failing message is only reported. Nothing is written for it, and the
                    // handler keeps taking later messages.
                    Starter.ReportErrorConsole(ex);
                }
            });
        }

        protected override void Stop()
        {
            _toMq.Dispose();
            _fromMq.Dispose();
        }
    }
}
