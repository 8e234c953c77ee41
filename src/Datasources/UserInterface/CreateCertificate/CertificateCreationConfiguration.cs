/*
 * Holds the subject, password, repeated password and output file name used when creating a
 * certificate.
 */
namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate {
  class CertificateCreationConfiguration {
    internal string Subject {
      get;
      set;
    }

    internal string Password {
      get;
      set;
    }

    internal string PasswordRepeated {
      get;
      set;
    }

    internal string Filename {
      get;
      set;
    }
  }
}
