namespace Umbraco.Forms.Mvc.Bridge
{
    /// <summary>A view that carries the host page node and the macro parameters the bridge passes along.</summary>
    public interface IMvcBridgeView
    {
        object Node { get; set; }
        object Parameter { get; set; }
    }
}
