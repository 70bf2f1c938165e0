namespace BelraLix
{
    /// <summary>Something that draws range decorations: it gives the mesh of each order its writer fills.</summary>
    internal interface IRangeDecorationMeshOwner
    {
        RangeDecorationMesh GetMesh(RangeDecorationOrder order);
    }
}
