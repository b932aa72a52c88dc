namespace AllaVia.Stubs { }
