/*
 * Builds one example session in memory, along with the data the exporters take beside it: UI
 * settings, run log, audit trail, signatures and a session service. Create must run first, since
 * RunLog and AuditTrail take the session it returns. RunLog reads the protocol's Id from it, and
 * AuditTrail holds the session itself. Every time stamp is derived from Start, so all parts of one
 * export agree on the run's timing. Each method builds new objects on every call; nothing is
 * cached between calls.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Example
{
    /// <summary>
    /// One small session as the host application hands it to the exporters: a protocol with a
    /// measurement in a kinetic loop, a 96-well plate with standards, samples and a blank, the
    /// instrument, the run log, the audit trail and a signature.
    /// </summary>
    public static class HostSession
    {
        /// <summary>
        /// Marked as UTC so the time stamps built from it carry an explicit kind; the run log adds
        /// nine minutes to it for its end entry.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 3, 4, 8, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns a new object on each call; Program calls it once per exporter, so no exporter
        /// sees settings another one changed.
        /// </summary>
        public static ReportExportUiData UiData()
        {
            return new ReportExportUiData
            {
                ApplicationName = "PlateApp 3.1",
                ApplicationVersion = "3.1.7",
                LaboratoryName = "Enzyme Lab",
                LaboratoryEmail = "lab@example.org",
                PhotometricDataNumberFormat = 3,
                CalculatedDataNumberFormat = 2
            };
        }

        public static Session Create()
        {
            var session = new Session
            {
                Name = "Assay 7",
                Description = "ELISA run",
                Version = "3.1.2",
                ExecutionStart = Start,
                User = new User { Name = "Ann Analyst" },
                Instrument = new Instrument
                {
                    InstrumentType = new InstrumentType { Name = "Reader X", ProductId = 3001 },
                    SerialNumber = "SN-100",
                    MajorVersion = 2,
                    MinorVersion = 5,
                    Build = 12,
                    IncubatorSetTemperature = 370,
                    InstrumentModules =
                    {
                        new InstrumentModule
                        {
                            Name = "Photometer",
                            InstrumentModuleType = InstrumentModuleType.MeasurementModule,
                            MeasurementMethods = MeasurementMethods.ABSTop,
                            SerialNumber = "PM-7",
                            FilterContainers = { new FilterContainer { Filters = { new Filter { Name = "F450", Position = 2, Wavelength = 450, Bandwidth = 10 } } } }
                        },
                        new InstrumentModule { InstrumentModuleType = InstrumentModuleType.Dispenser, Dispenser = 1, SerialNumber = "D-1" }
                    }
                },
                Protocol = new Protocol { Name = "ELISA protocol", UseSettleDelay = true },
                PlateLayout = new PlateLayout()
            };

            // The measurement and dispense steps go into the kinetic loop through the value
            // AddChild returns, while the pause is added to the protocol itself, so it stays
            // outside the loop's five iterations.
            var loop = session.Protocol.AddChild(new KineticLoopStep { Name = "Kinetic loop 1", LoopCount = 5, IterationInterval = TimeSpan.FromSeconds(30) });
            // Its filter name, wavelength and position match the F450 filter of the photometer
            // module.
            loop.AddChild(new PhotometricFilterMeasurementStep { Name = "Absorbance 1", Filters = { new MeasurementFilter { Name = "F450", Wavelength = 450, FilterPosition = 2 } } });
            // Dispenser 1 is the number given to the instrument's dispenser module.
            loop.AddChild(new DispenseStep { Name = "Dispense 1", Dispenser = 1, Volume = 50, MeasurementIteration = 3, Position = 2 });
            session.Protocol.AddChild(new PauseStep { Name = "Pause 1", UserAction = true, Message = "Add reagent" });

            // 12 by 8 wells make a 96-well plate; the same template is set as the layout default
            // and on the plate.
            var template = new PlateTemplate { Name = "96 wells", WellCountX = 12, WellCountY = 8 };
            session.PlateLayout.DefaultPlateTemplate = template;
            var plate = new Plate { Name = "Plate 1", PlateNumber = 1, PlateTemplate = template };
            var standard = new Sample { Name = "Std1", SampleType = SampleType.Standard, Concentration = 2.5m, Unit = "mg/l", Groups = { new SampleGroup { Name = "Curve" } } };
            var blank = new Sample { Name = "Blank", SampleType = SampleType.Blank, Dilution = 10m };
            var unknown = new Sample { Name = "Sample 1", SampleType = SampleType.Unknown, Dilution = 2m };
            // Wells are added out of location order, for example X 1 before X 0 in row 0.
            // Consumers that order by location, such as ProcessLayout sorting by Y then X,
            // therefore put Std1_1 before Std1_2.
            plate.Wells.Add(new Well { WellLocationX = 1, WellLocationY = 0, Replicate = new Replicate { Name = "Std1_2", Sample = standard } });
            plate.Wells.Add(new Well { WellLocationX = 0, WellLocationY = 0, Replicate = new Replicate { Name = "Std1_1", Sample = standard } });
            plate.Wells.Add(new Well { WellLocationX = 0, WellLocationY = 1, Replicate = new Replicate { Name = "Blank_1", Sample = blank } });
            plate.Wells.Add(new Well { WellLocationX = 3, WellLocationY = 1, Replicate = new Replicate { Name = "Sample 1_2", Sample = unknown } });
            plate.Wells.Add(new Well { WellLocationX = 2, WellLocationY = 1, Replicate = new Replicate { Name = "Sample 1_1", Sample = unknown } });
            // A well without a replicate, in the last row (Y 7 of 8), so it holds no sample.
            plate.Wells.Add(new Well { WellLocationX = 5, WellLocationY = 7 });
            session.PlateLayout.Plates.Add(plate);
            return session;
        }

        /// <summary>
        /// The end entry is listed before the start entry; only the start entry names a step, the
        /// protocol's Id.
        /// </summary>
        public static List<ExecutionLog> RunLog(Session session)
        {
            return new List<ExecutionLog>
            {
                new ExecutionLog { EntryTime = Start.AddMinutes(9), Event = "Run ended", Info = "All plates done" },
                new ExecutionLog { EntryTime = Start, Event = "Run started", Info = "Plate 1 in", StepId = session.Protocol.Id }
            };
        }

        /// <summary>
        /// One verified modification entry tied to the session, with one changed and one added
        /// type.
        /// </summary>
        public static List<AuditTrailSession> AuditTrail(Session session)
        {
            return new List<AuditTrailSession>
            {
                new AuditTrailSession
                {
                    Session = session,
                    Verified = true,
                    Date = Start,
                    UserFullName = "Ann Analyst",
                    ActionType = AuditTrailActionType.Modified,
                    UserMessage = "Changed volume",
                    ChangedTypes = { new AuditTrailSessionChangedType { TypeName = "DispenseStep", FieldCount = 2 } },
                    AddedTypes = { new AuditTrailSessionAddedType { TypeName = "PauseStep", FieldCount = 3 } }
                }
            };
        }

        /// <summary>
        /// One approved signature made after the run; the doubled backslash in the domain name is a
        /// C# escape for a single backslash.
        /// </summary>
        public static List<SessionSignature> Signatures()
        {
            return new List<SessionSignature>
            {
                new SessionSignature { SessionName = "Assay 7", Verified = true, UserDomainName = "LAB\\ann", PrintName = "Ann Analyst", Date = Start, Type = SignatureType.Approved, AfterRunSigned = true, Comment = "Looks good" }
            };
        }

        /// <summary>
        /// The host's session service as the run log asks it.
        /// </summary>
        public class SessionService : ISessionService
        {
            /// <summary>
            /// Ignores the session it is given and returns new rules with a default
            /// InstrumentCapability on each call.
            /// </summary>
            public ProtocolRules GetProtocolRules(Session session)
            {
                return new ProtocolRules { InstrumentCapability = new InstrumentCapability() };
            }
        }
    }
}
