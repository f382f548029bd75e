#pragma warning disable 1591

namespace GalveNix.Extensions.markup {
    
    
    public partial class newmarkup {
    }
}
