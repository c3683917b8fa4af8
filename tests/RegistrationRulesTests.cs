/*
 * Checks the registration model's validation attributes through Validator.TryValidateObject.
 * Complete builds a model that passes, inserting a fresh bank row and state row so their ids exist
 * in the database. The failing test then breaks five rules and compares the sorted error messages.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dapper;
using PABHtml.Models;
using Xunit;

namespace PABHtml.Tests
{
    public class RegistrationRulesTests
    {
        static LoginRegistrationModel Complete()
        {
            using (var db = Api.Db())
            {
                var bank = db.ExecuteScalar<int>("insert into Banks default values returning Id");
                var state = db.ExecuteScalar<int>("insert into States default values returning Id");
                return new LoginRegistrationModel
                {
                    v_companyname = "Acme", v_bba = "123", v_bba_confirm = "123", v_tin = "123456789", v_email = "ann@acme.com",
                    v_city = "Austin", v_state = state, v_bank = bank, v_cbank = bank, v_cba = "456", v_cba_confirm = "456",
                    v_routingNumber = "123456789", v_routingNumber_confirm = "123456789",
                    v_cr_routingNumber = "987654321", v_cr_routingNumber_confirm = "987654321",
                    v_name = "Ann", v_lastname = "Lee", r_username = "annlee01", v_zipcode = "12345",
                    v_phone = "555-123-4567", agree = "yes", v_address = "1 Main St"
                };
            }
        }

        static IEnumerable<string> Failures(LoginRegistrationModel model)
        {
            var results = new List<ValidationResult>();
            // Passing true checks every property attribute rather than only the required ones, so
            // all rule messages are collected.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            // Sorting lets the expected messages be written in alphabetical order whatever order
            // validation produced them in.
            return results.Select(r => r.ErrorMessage).OrderBy(m => m);
        }

        [Fact]
        public void CompleteModelWithStoredBankAndStatePasses()
        {
            Assert.Empty(Failures(Complete()));
        }

        [Fact]
        public void UnknownBankAndStateMismatchAndBadRoutingNumberFail()
        {
            var model = Complete();
            // -1 is used for bank and state as ids absent from their tables. The mismatched credit
            // confirmation, the two-digit routing number and the eleven-digit tax id each add one
            // more message.
            model.v_bank = -1;
            model.v_state = -1;
            model.v_cba_confirm = "999";
            model.v_routingNumber = model.v_routingNumber_confirm = "12";
            model.v_tin = "12345678901";
            Assert.Equal(new[] { "Credit Account Number does not match", "Debit Routing Number not valid", "Provided bank not valid", "Provided Fed Tax ID Number not valid", "Provided state not valid" }, Failures(model));
        }
    }
}
