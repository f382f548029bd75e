#pragma warning disable 1591

namespace GalveNix {
    
    
    public partial class Global {
    }
}
