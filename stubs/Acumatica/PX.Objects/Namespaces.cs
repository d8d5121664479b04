// Part of the stand-in for Acumatica ERP: namespaces that JalleLia imports without calling anything in them.
namespace PX.Objects.AR.CCPaymentProcessing { public static class NamespaceInfo { } }
namespace PX.Objects.AR.CCPaymentProcessing.Common { public static class NamespaceInfo { } }
namespace PX.Objects.AR.CCPaymentProcessing.Helpers.Common { public static class NamespaceInfo { } }
namespace PX.Objects.AR.CCPaymentProcessing.Repositories { public static class NamespaceInfo { } }
namespace PX.Objects.AR.GraphExtensions.CustomerMaint_Extensions { public static class NamespaceInfo { } }
namespace PX.Objects.CM { public static class NamespaceInfo { } }
namespace PX.Objects.CM.Extensions { public static class NamespaceInfo { } }
namespace PX.Objects.GL.FinPeriods { public static class NamespaceInfo { } }
namespace PX.Objects.IN.Overrides.INDocumentRelease { public static class NamespaceInfo { } }
namespace PX.Objects.PM { public static class NamespaceInfo { } }
namespace PX.Objects.PO { public static class NamespaceInfo { } }
namespace PX.Objects.SO.DAC { public static class NamespaceInfo { } }
namespace PX.Objects.Common.Extensions { public static class NamespaceInfo { } }
namespace PX.Objects.Common { public static class NamespaceInfo { } }
