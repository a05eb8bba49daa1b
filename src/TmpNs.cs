namespace DALUtils { }
namespace PSIGDatos { }
