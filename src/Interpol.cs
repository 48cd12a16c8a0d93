namespace dalsavan
{
    // Created by the eShel and vhires line straightening code (Eshel.cs, dalsavan/Eshel.cs, dalsavan/vhires.cs),
    // which uses no member of it.
    class Interpol
    {
    }
}
